/*
 * Runs a focus sampling sequence on the Controller. It moves to startP, then for each of sampleN
 * frames it waits, triggers an exposure through Release_Click, and steps startP down by stepN.
 * When no shutter add-in is configured, it also follows is_shutter_open itself. If image capture
 * is on, it pauses after each exposure until Releasewait is called. After the last frame it can
 * move to an evaluated focus; otherwise it goes back to the starting position. Every wait polls
 * every 100 ms, pumps DoEvents, and stops as soon as isActive turns false.
 */
namespace mivoTro
{
	using System;
	using System.Windows.Forms;
	using ASCOM;
	using ASCOM.DriverAccess;

	/// <summary>
	/// releasethread の概要の説明です。
	/// </summary>
	class releasethread : IDisposable
	{
		private bool disposed = false;
		private byte[] cmd = new byte[1];
		private Controller ctrl;
		/// <summary>
		/// startP is changed during the run and always holds the target of the current frame.
		/// </summary>
		private int startP, sampleN, stepN;
		/// <summary>
		/// Seconds to pause before each exposure; the constructor replaces the default.
		/// </summary>
		private int waitting_time = 2; // 露出と移動を繰り返す際の待ち時間
		/// <summary>
		/// Set by Wait and cleared by Releasewait while sequence polls it; volatile so the polling
		/// loop sees a change made on another thread.
		/// </summary>
		private volatile bool wait;
		/// <summary>
		/// Empty or "none" makes sequence watch is_shutter_open itself.
		/// </summary>
		private string dll; // シャッターアドインDLL
		private int expose;
		private settings setval;
		/// <summary>
		/// Position before the run; the focuser returns here unless auto-move reached a focus.
		/// </summary>
		private int start_position;
		/// <summary>
		/// Clearing this makes isActive false, which ends every polling loop.
		/// </summary>
		internal bool sampling_seq;


		// 
		// スレッドクラス
		// 
		/// --------------------------------------------------------------
		internal releasethread(Controller ctrl, int startP, int sampleN, int stepN, int wait) {
			this.ctrl = ctrl;
			this.setval = ctrl.setval;
			this.startP = startP;
			this.sampleN = sampleN;
			this.stepN = stepN;
			this.waitting_time = wait;
			dll = ctrl.pForm.PCset.current.releaseAddin;
			expose = ctrl.pForm.PCset.current.release_time;
		}

		/// --------------------------------------------------------------
		public void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if (!this.disposed) {
				// If disposing equals true, dispose all managed 
				// and unmanaged resources.
				if (disposing)
					ctrl.guardit(false);
				// Only an explicit Dispose calls guardit(false); the finalizer path just marks the
				// object disposed.
				disposed = true;
			}
		}
		/// --------------------------------------------------------------
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// --------------------------------------------------------------
		~releasethread() {
			Dispose(false);
		}
		// methods for control
		/// --------------------------------------------------------------
		private void Wait() {
			wait = true;
		}
		/// --------------------------------------------------------------
		internal void Releasewait() {
			wait = false;
		}
		internal bool isWait { get { return wait; } }

		/// --------------------------------------------------------------
		internal void sequence() {
			int tick;
			// These checks return before guardit(true), so no guard is held yet.
			if (!ctrl.getdevice) {
				return;
			}
			if (!setval.is_org) {
				MessageBox.Show(ctrl.LC.get_massage("原点がありません。原点検出を実行してください。"));
				return;
			}
			if (setval.is_shutter_open) {
				MessageBox.Show(ctrl.LC.get_massage("シャターが可動中です。終了するまで実行できません。"));
				return;
			}
			sampling_seq = true;
			ctrl.guardit(true);
			System.Threading.Thread.Sleep(25);
			if (!ctrl.guardit_result) {
				sampling_seq = false;
				return;
			}
			ctrl.pForm.Autostart = DateTime.Now;
			start_position = setval.current_position;

			if (ctrl.move_to(startP) == 0) {
				ctrl.progress("0/" + sampleN.ToString());
				// Allows three times the usual timeout; for example, waitting 50 gives 150 polls
				// of 100 ms, about 15 s.
				int i = ctrl.pForm.PCset.current.waitting * 3;
				while ((!Dai1math.is_near(ctrl.myDevice, startP, setval.current_position) || setval.moving) && isActive) {
					System.Threading.Thread.Sleep(100);
					Application.DoEvents();
					if (i-- <= 0) {
						moving_error(startP);
						break;
					}
				}
				// i > 0 means the target was reached in time; nanofocus devices carry on even
				// after the timeout.
				if (i > 0 || ctrl.is_nanofocus) {

					int k;
					bool stopped = false;
					for (k = 0; k < sampleN; k++) {
						// 露出待ち
						while (ctrl.ASCOMdevice_IsMoving) {
							System.Threading.Thread.Sleep(100);
							if (!isActive || ctrl.ASCOMdevice == null)
								break;
						}
						tick = Environment.TickCount;
						// For example, waitting_time 2 sets a deadline 2000 ms ahead.
						tick += waitting_time * 1000;
						while (tick > Environment.TickCount && isActive) {
							System.Threading.Thread.Sleep(100);
							Application.DoEvents();
						}
						if (!isActive) {
							break;
						}

						// 露出開始
						ctrl.progress((k+1).ToString() + "/" + sampleN.ToString());
						i = ctrl.pForm.PCset.current.waitting;
						// The flag is cleared before the click, so only this click's completion
						// ends the wait.
						ctrl.Release_Click_res = false;
						ctrl.Release_Click(this, new EventArgs());
						while (!ctrl.Release_Click_res && isActive) {
							System.Threading.Thread.Sleep(100);
							if (i-- <= 0) {
								MessageBox.Show(ctrl.LC.get_massage("シャッター動作不良"));
								break;
							}
						}
						if (i <= 0 || !isActive)
							break;

						// シャッター開放確認
						if (dll == "" || dll == "none") {
							i = ctrl.pForm.PCset.current.waitting;
							while (!setval.is_shutter_open && isActive) {
								System.Threading.Thread.Sleep(100);
								Application.DoEvents();
								if (i-- <= 0) {
									MessageBox.Show(ctrl.LC.get_massage("シャッター・オープン確認待ちタイムアウト") + "\r\n" + setval.is_shutter_open.ToString());
									break;
								}
							}
							if (i <= 0 || !isActive)
								break;
						}
						// 画像保存？
						setval.previous_position = setval.current_position;
						setval.Dprevious_position = ctrl.step2position(setval.previous_position);
						if (ctrl.pForm.capture_start && !ctrl.test) {
							// The save wait is set before the shutter closes; the loop at isWait
							// then holds until Releasewait.
							Wait(); // 画像保存待機
						}

						// シャッター閉鎖
						if (dll == "" || dll == "none") {
							// The timeout includes the exposure time; for example, release_time 30
							// and waitting 50 give 350 polls, about 35 s.
							i = ctrl.pForm.PCset.current.release_time * 10 + ctrl.pForm.PCset.current.waitting;
							while (setval.is_shutter_open && isActive) {
								System.Threading.Thread.Sleep(100);
								Application.DoEvents();
								if (i-- <= 0) {
									MessageBox.Show(ctrl.LC.get_massage("シャッター・クローズ確認待ちタイムアウト") + "\r\n" + setval.is_shutter_open.ToString());
									break;
								}
							}
							if (i <= 0)
								break;
							// 画像保存中
							if (!isActive)
								break;
						}

						while (isWait && isActive) {
							System.Threading.Thread.Sleep(100);
							Application.DoEvents();
						}
						if (!isActive) {
							// An abort during the save wait skips the return to the start
							// position.
							stopped = true;
							break;
						}

						if (k < sampleN - 1) {
							// Each frame is one step lower; for example, startP 1000, stepN 20 and
							// sampleN 3 give frames at 1000, 980 and 960.
							startP -= stepN;

						}
						else {
							// Without automove, the loop breaks with k at sampleN-1, so the code
							// after the loop returns to start_position.
							if (!ctrl.pForm.PCset.current.automove) {
								ctrl.pForm.eval_success = true;
								break;
							}
							ctrl.progress("Auto Move");
							double d_finished_position; // FWHM又はピーク
							if (ctrl.test) {
								d_finished_position = ctrl.test_P;
							}
							else if (ctrl.pForm.PCset.current.autofocus) {
								double peak;
								d_finished_position = ctrl.pForm.get_mean_focus(out peak);

								// double.MinValue is the failure value returned by get_mean_focus.
								if (d_finished_position == double.MinValue) {
									if (!ctrl.pForm.remote_ON)
										MessageBox.Show(ctrl.LC.get_massage("オートフォーカスに失敗しました。"), ctrl.Text);
									break;
								}
							}
							else {
								if (ctrl.pForm.Graph == null) {
									MessageBox.Show(ctrl.LC.get_massage("フォーカス評価画面が開いていません。"), ctrl.Text);
									break;
								}
								d_finished_position = ctrl.pForm.Graph.focusHere;
							}
							startP = ctrl.position2step(d_finished_position);
							// The focus must lie between 0 and span minus margin.
							if (startP < 0 || setval.span - ctrl.margin() < startP) {
								if (!ctrl.pForm.remote_ON)
									MessageBox.Show(ctrl.LC.get_massage("フォーカス位置が不正です。"), ctrl.Text);
								break;
							}
							// After this, the move below runs and the loop ends with k equal to
							// sampleN, so the focuser stays at the focus.
							ctrl.pForm.eval_success = true;
						}
						if (ctrl.move_to(startP) != 0) {
							break;
						}
						i = ctrl.pForm.PCset.current.waitting;
						while ((!Dai1math.is_near(ctrl.myDevice, startP, setval.current_position) || setval.moving) && isActive) {
							System.Threading.Thread.Sleep(100);
							Application.DoEvents();
							if (i-- <= 0) {
								moving_error(startP);
								break;
							}
						}
						if (i <= 0 || !isActive)
							break;
					}// for
					// Returns to start_position whenever the loop ended early or without
					// auto-move.
					if (!stopped && k < sampleN) {
						while (setval.moving) {
							System.Threading.Thread.Sleep(100);
							Application.DoEvents();
						}
						i = ctrl.pForm.PCset.current.waitting;
						// Issues move_to again whenever the device is idle but not yet near the
						// start; this loop does not check isActive.
						while (!Dai1math.is_near(ctrl.myDevice, start_position, setval.current_position) || setval.moving) {
							if (!setval.moving) {
								ctrl.move_to(start_position);
							}
							System.Threading.Thread.Sleep(100);
							Application.DoEvents();
							if (i-- <= 0) {
								moving_error(start_position);
								break;
							}
						}
					}
				} // 移動可能か
			} // 移動指示できたか

			ctrl.guardit(false);
			if (ctrl.pForm.capture_start) {
				ctrl.pForm.capturestart("RELEASE", new System.EventArgs());
			}
			sampling_seq = false;
			Dispose();
		}
		/// --------------------------------------------------------------
		private void moving_error(int target) {
			// Nothing is shown under remote control or for nanofocus devices, so a failed move is
			// silent there.
			if (isActive && !ctrl.pForm.remote_ON && !ctrl.is_nanofocus) {
				string str = "\r\ntarget:" + target.ToString() + " - actual:" + setval.current_position.ToString();
				System.Windows.Forms.MessageBox.Show(ctrl.LC.get_massage("移動に失敗しました。") + str, ctrl.Text);
			}
		}
		// monitor active sequence
		/// --------------------------------------------------------------
		private bool isActive { get { return (ctrl.pForm.capture_start || ctrl.test) && sampling_seq ; } }
	}
}

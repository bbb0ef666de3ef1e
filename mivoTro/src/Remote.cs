/*
 * Runs a TCP command server so that one remote client at a time can drive the focuser application.
 * The constructor opens a listener on the configured port and starts the Listener thread. That
 * thread polls for pending connections every 100 ms and, while no client is being served, accepts
 * one socket and starts the connction thread for it. The connection thread checks the client
 * address, then reads ASCII commands and passes each one to data_analize. data_analize acts on the
 * main form and its controller and replies through send. The shared sok field carries the session
 * from one thread to the other, and abort stops both threads.
 */
namespace mivoTro
{
	using System;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
	using System.Text;
	using System.Windows.Forms;
	using ASCOM;
	using ASCOM.DriverAccess;

	/// <summary>
	/// Remote の概要の説明です。
	/// </summary>
	class Remote
	{
		// アプリケーションのメイン ウィンドウ
		private Focuser pForm;
		// TCPでクライアントからの通信を待ち受けるリスナー
		private TcpListener server = null;
		/// <summary>
		/// Listener only accepts connections; connction serves the socket it accepted, one client
		/// at a time.
		/// </summary>
		private Thread Listener, connction;
		/// <summary>
		/// A non-null value means a session is in progress, so the listener accepts nothing new
		/// until the connection worker sets it back to null.
		/// </summary>
		private Socket sok = null;
		/// <summary>
		/// Remote endpoint of the latest client; it is kept after the client disconnects so
		/// show_client can still display it.
		/// </summary>
		private IPEndPoint You;
		/// <summary>
		/// TickCount at session start or at the last reply; the connection loop ends the session
		/// once it is more than 10000 ms old.
		/// </summary>
		private int timetick;
		/// <summary>
		/// True only while an allowed client is being served; each change is also reported to the
		/// main form through remote_state.
		/// </summary>
		private bool remote_connection = false;

		/// --------------------------------------------------------------
		public Remote(Focuser pForm) {
			this.pForm = pForm;
			//設定のポート番号で接続を受け入れるリスナを作成する
			server = new TcpListener(IPAddress.Any, pForm.PCset.current.listenport);
			// Refuses to share the port with any other socket bound to it.
			server.ExclusiveAddressUse = true;
			Listener = new Thread(new ThreadStart(Listener_worker));
			Listener.Name = "Listener";
			Listener.Start();
		}

		/// --------------------------------------------------------------
		~Remote() {
			abort();
		}

		/// --------------------------------------------------------------
		internal void abort() {
			// Aborting the listener raises ThreadAbortException in Listener_worker; that is not a
			// SocketException, so only its finally block runs, closing the client socket and
			// stopping the listener.
			if (connction != null && connction.IsAlive)
				connction.Abort();

			if (Listener != null && Listener.IsAlive) { // リスナーを閉じる
				Listener.Abort(); // receiveメソッドで待っている場合、メソッドを例外終了させる
			}
		}

		/// --------------------------------------------------------------
		internal bool Remote_Connection {
			get { return remote_connection; } 
			set {
				remote_connection = value;
			}
		}
		/// --------------------------------------------------------------
		private void Listener_worker() {
			try {
				server.Start();
				while (true) {
					if (server == null)
						break;
					// Pending does not block, so the loop stays abortable; a connection arriving
					// while sok is set stays queued until the current session ends.
					if (server.Pending()) {
						if (sok == null) {
							sok = server.AcceptSocket();
							connction = new Thread(new ThreadStart(connction_worker));
							connction.Name = "connection";
							connction.Start();
						}
					}
					Thread.Sleep(100);
				}
			}
			catch (SocketException) {
				// A SocketException, for example from Start when the port is taken, ends the
				// thread, and the finally block still runs.
				return;
			}
			finally {
				if (sok != null && sok.Connected) {
					sok.Close();
				}
				server.Stop();
				server = null;
			}
		}

		/// --------------------------------------------------------------
		private void connction_worker() {
			// Each Receive call is treated as one whole command, so a command longer than 256
			// bytes would be split.
			byte[] bytes = new byte[256];
			int len = 0;
			bool allow = false;
			//接続要求があった時の処理
			if (sok.Connected) {
				You = (IPEndPoint)sok.RemoteEndPoint;
				// An empty clientaddress accepts any client; otherwise the peer must equal one of
				// the addresses the configured name resolves to.
				if (pForm.PCset.current.clientaddress=="")
					allow = true;
				else {
					// 解決できないクライアント名では誰も受け入れない
					try {
						foreach (IPAddress a in Dns.GetHostAddresses(pForm.PCset.current.clientaddress)) {
							if (a.Equals(You.Address)) {
								allow = true;
								break;
							}
						}
					}
					catch (SocketException) {
					}
				}
				// A rejected client is shut down at once and gets no reply.
				if (allow) {
					remote_connection = true;
					pForm.remote_state(remote_connection);
					// メインスレッドの更新が止まってしまうため、共有の必要のない変数をここで初期化
					timetick = Environment.TickCount;
					// Connected only reflects the last socket operation, so a silent peer is ended
					// by the idle timeout rather than by this test.
					while (sok.Connected) {
						if (sok.Available > 0) {
							try {
								// Exceptions from Receive or from data_analize are swallowed; in
								// that case no reply is sent and the idle timer is not reset.
								len = sok.Receive(bytes, 0, bytes.Length, SocketFlags.None);
								if (len > 0) {
									data_analize(bytes, len);
								}
							}
							catch (Exception) {
							}
						}
						// 受信データの処理とタイムアウトの監視
						Thread.Sleep(50);
						// The int subtraction wraps, so the test still holds when TickCount
						// overflows; for example, 10001 ms without a reply ends the session.
						if (Environment.TickCount - timetick > 10000) // client TimeOut 10 sec.
							break;
					}
					remote_connection = false;
					pForm.remote_state(remote_connection);
				}
				sok.Shutdown(SocketShutdown.Both);
				sok.Close();
			}
			// Frees the slot so the listener can accept the next queued connection.
			sok = null;
		}

		/// --------------------------------------------------------------
		internal bool send(string text) {
			// Returns false for empty text or a disconnected socket, and true only when one Send
			// call writes every byte.
			if (sok.Connected && text.Length > 0) {
				byte[] buffer = Encoding.ASCII.GetBytes(text);
				if (buffer.Length == sok.Send(buffer, 0, buffer.Length, SocketFlags.None)) {
					return true;
				}
			}
			return false;
		}
			
		/// <summary>
		/// Example: the bytes "cover\r\n" become "COVER"; with Slit 3 the reply is "COVER TRUE 3",
		/// and for an unknown word it is "&lt;word&gt; FALSE".
		/// </summary>
		private void data_analize(byte[] bytes, int len) {
			//受信したデータを文字列に変換
			string recv = Encoding.ASCII.GetString(bytes, 0, len).ToUpper().Trim();
			// 処理したか
			bool success = true;
			// 帰り値
			string return_val = "";

			switch (recv.ToUpper()) {
				case "READY":
					if (pForm.ctrl == null) {
						success = false;
					} else
						success = pForm.ctrl.Ready();
					break;
				// Opens the control form first, then requires it to be visible with its device
				// acquired before switching to auto mode.
				case "INITIALIZE":
					pForm.Control_Form_Open();
					if (pForm.ctrl == null || !pForm.ctrl.Visible || !pForm.ctrl.getdevice) {
						success = false;
						break;
					}
					pForm.ctrl.setAutoMode(); // 制御画面の自動化設定
					pForm.Graph_Form_Open();
					break;
				case "EXPOSE": // 露出開始
					if (pForm.ctrl == null) {
						success = false;
					} else
						pForm.ctrl.Release_Click(this, new EventArgs());
					break;
				case "GET1STIMAGE": // 最初の画像を表示しているか
					success = pForm.get_first_image;
					break;
				case "SAMPLINGSTART": // シーケンス開始
					if (pForm.ctrl == null) {
						success = false;
					} else {
						pForm.ctrl.Sample_Start();
						// Reports whether the sampling thread is alive right after Sample_Start
						// returns.
						success = pForm.ctrl.release_thread != null && pForm.ctrl.release_thread.IsAlive;
					}
					break;
				case "CAPTURE": // 候補点画像保存
					// Replies TRUE whatever capturestart does.
					pForm.capturestart(this, new EventArgs());
					break;
				case "EVALUATING":
					// 評価中
					if (pForm.ctrl == null) {
						success = false;
					} else {
						success = pForm.ctrl.release_thread != null && pForm.ctrl.release_thread.IsAlive;
					}
					break;
				case "SUCCESS":
					// 評価成功か
					success = pForm.eval_success;
					break;
				case "BYE":
					pForm.Focuser_Close();
					break;
				case "COVEROPEN":
					if (pForm.ctrl == null) { success = false; break; }
					// The reply is TRUE whatever the device action returns.
					pForm.ctrl.ASCOMdevice.Action("setCover", "2");
					break;
				case "COVERCLOSE":
					if (pForm.ctrl == null) { success = false; break; }
					pForm.ctrl.ASCOMdevice.Action("setCover", "0");
					break;
				case "COVER": // カバー位置
					// A negative Slit is treated as an unknown cover position and answered FALSE.
					if (pForm.ctrl == null || pForm.ctrl.Slit < 0) {
						success = false;
						break;
					}
					return_val = pForm.ctrl.Slit.ToString();
					break;
				case "ROTATORRIGHT":
					if (pForm.ctrl == null) { success = false; break; }
					// A result that is not an integer makes Int32.Parse throw; the exception
					// reaches the catch in connction_worker and no reply is sent.
					pForm.ctrl.Rotator = Int32.Parse(pForm.ctrl.ASCOMdevice.Action("setRotator", "2"));
					break;
				case "ROTATORLEFT":
					if (pForm.ctrl == null) { success = false; break; }
					pForm.ctrl.Rotator = Int32.Parse(pForm.ctrl.ASCOMdevice.Action("setRotator", "0"));
					break;
				case "ROTATOR": // ローテーター位置
					if (pForm.ctrl == null || pForm.ctrl.Rotator < 0) {
						success = false;
						break;
					}
					return_val = pForm.ctrl.Rotator.ToString();
					break;
				case "FANON":
					if (pForm.ctrl == null) { success = false; break; }
					pForm.ctrl.Fan = true;
					break;
				case "FANOFF":
					if (pForm.ctrl == null) { success = false; break; }
					pForm.ctrl.Fan = false;
					break;
				case "FAN":
					// FALSE covers both a missing controller and a fan that is off.
					success = pForm.ctrl != null && pForm.ctrl.Fan;
					break;
				case "TEMPERATURE":
					// An empty string means no temperature is available.
					string temp = (pForm.ctrl == null) ? "" : pForm.ctrl.Temperature;
					if (temp == "") {
						success = false;
						break;
					}
					return_val = temp;
					break;
				case "MINIMIZED": // コントロールパネル最小化
					pForm.Minimized();
					break;
				case "NORMAL":
					pForm.Normal();
					break;
				// Has no action of its own; the reply below resets the idle timer.
				case "KEEPALIVE":
					break;
				default:
					success = false;
					break;
			}
			string buf = recv + " " + ((success) ? "TRUE" : "FALSE") + ((return_val != "") ? " " : "") + return_val;
			send(buf);
			// Every processed command, even an unknown one, restarts the 10 s timeout.
			timetick = Environment.TickCount;
		}

		/// --------------------------------------------------------------
		private IPAddress select_IP(IPAddress[] IPs, bool ipv6) {
			// Picks the first address whose text has a dot after position 0 as IPv4, or the first
			// without one as IPv6, and returns null if none matches.
			IPAddress ret = null;
			foreach (IPAddress t in IPs) {
				if (ipv6) {
					if (t.ToString().IndexOf('.') <= 0) {
						ret = t;
						break;
					} else continue;
				}
				else {
					if (t.ToString().IndexOf('.') > 0) {
						ret = t;
						break;
					}
				}
			}
			return ret;
		}
		/// --------------------------------------------------------------
		internal void show_client() {
			// Shows the latest client even after that client has disconnected.
			if (You != null)
				MessageBox.Show(You.Address.ToString(), "Conneted client");
		}
	}
}

/*
 * Lists the focuser members that ASCOM_Focuser forwards by reflection; each is looked up on the
 * loaded driver by this exact name.
 */
namespace mivoTro{
	public interface IFocuser{ //ASCOM Helper2 Focuser Interface
		bool Absolute { get; }
		bool IsMoving { get; }
		bool Link { get; set; }
		int MaxIncrement { get; }
		int MaxStep { get; }
		int Position { get; }
		double StepSize { get; }
		bool TempComp { get; set; }
		bool TempCompAvailable { get; }
		double Temperature { get; }
		void Halt();
		void Move(int position);
		void SetupDialog();
	}
}

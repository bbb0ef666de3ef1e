/*
 * Lists the telescope members that Telescope forwards by reflection; each is looked up on the
 * loaded driver by this exact name.
 */
namespace mivoTro{
	 public interface ITelescope{ //ASCOM Helper2 Driver Interface
		int Direction { get; set; }
		int GDirection { get; set; }
		bool Connected { get; set; }
		bool has_telescope { get; }
		bool CanPulseGuide { get; }
		bool AtPark { get; }
		bool IsPulseGuiding { get; }
		double GuideRateRightAscension { get; set; }
		double GuideRateDeclination { get; set; }
		void GuideDirections(string name);
		void TelescopeAxes(string name);
		void PulseGuide(int interval);
		void MoveAxis(double rate);
	}
}

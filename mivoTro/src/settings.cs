/*
 * Plain mutable record of position, shutter, temperature and motion state; the constructor sets
 * every number to zero, every flag to false and ID to empty, except maxstep, which starts at 500.
 */
namespace mivoTro
{
    public class settings
	{
		public int current_position;
		public int previous_position;
		public int terminal_position;
		public double Dcurrent_position;
		public double Dprevious_position;
		public bool is_shutter_open;
		public bool is_org;
		public int span;
		public double Temp;
		public bool moving;
		public bool TempCompAvailable;
		public bool TempComp;
		public string ID;
		public int maxstep;

		public settings()
		{
			current_position = 0;
			terminal_position = 0;
			previous_position = 0;
			Dcurrent_position = 0.0;
			Dprevious_position = 0.0;
			is_shutter_open = false;
			is_org = false;
			span = 0;
			Temp = 0.0;
			moving = false;
			TempCompAvailable = false;
			TempComp = false;
			ID = "";
			maxstep = 500;
		}
    }
}

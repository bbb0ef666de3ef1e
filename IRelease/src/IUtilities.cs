namespace mivoTro{
	/// <summary>
	/// Choose and DeviceType are bound by these exact names in Utilities.
	/// </summary>
	public interface IUtilities{ //ASCOM Helper 2 Util Interface
		string DeviceType { get; set; }
		string Choose(string driver_ID);
	}
}

/*
 * One chooser is created in the constructor and DeviceType writes straight into it, so setting
 * DeviceType before Choose decides which kind of driver is offered; Choose passes the ID on and
 * returns the chooser's answer unchanged.
 */
namespace ASCOMbridge
{
    /// <summary>
    /// Exposes the driver chooser behind mivoTro.IUtilities.
    /// </summary>
    public class Utilities : mivoTro.IUtilities
    {
        #region Internal
        private ASCOM.Utilities.Chooser chooser;
        #endregion

        #region Constructor and destructor
        public Utilities()
        {
            chooser = new ASCOM.Utilities.Chooser();
        }
        /// <summary>
        /// With no Dispose method here, the chooser is released only when this finalizer runs.
        /// </summary>
        ~Utilities()
        {
            if (chooser != null) chooser.Dispose();
        }
        #endregion

        #region Properties
        public string DeviceType { get { return chooser.DeviceType; } set { chooser.DeviceType = value; } }
        #endregion

        #region Methods
        public string Choose(string driver_ID)
        {
            return chooser.Choose(driver_ID);
        }
        #endregion
    }
}

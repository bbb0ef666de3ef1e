namespace ASCOMbridge
{
    /// <summary>
    /// Wraps a driver focuser behind mivoTro.IFocuser so every driver exception except Position's is
    /// swallowed and a fixed fallback value comes back instead.
    /// </summary>
    public class ASCOMFocuser : mivoTro.IFocuser, System.IDisposable
    {
        #region Internal
        private ASCOM.DriverAccess.Focuser AFocuser;
        #endregion

        #region Constructor and destructor
        public ASCOMFocuser(string ID)
        {
            AFocuser = new ASCOM.DriverAccess.Focuser(ID);
        }
        ~ASCOMFocuser()
        {
            // Runs on the finalizer thread, when the wrapper is collected without Dispose.
            if (AFocuser != null) AFocuser.Dispose();
        }
        public void Dispose()
        {
            if (AFocuser != null) AFocuser.Dispose();
            AFocuser = null;
            System.GC.SuppressFinalize(this);
        }
        #endregion

        #region Properties
        public bool Absolute
        {
            get
            {
                try { return AFocuser.Absolute; } catch { }
                return false;
            }
        }
        public bool IsMoving
        {
            get
            {
                try { return AFocuser.IsMoving; } catch { }
                // Reports moving on failure, so a caller polling until motion stops keeps waiting
                // rather than acting on an unknown state.
                return true;
            }
        }
        public bool Link
        {
            get
            {
                try { return AFocuser.Link; } catch { }
                return false;
            }
            set
            {
                try { AFocuser.Link = value; } catch { }
            }
        }
        public int MaxIncrement
        {
            get
            {
                try { return AFocuser.MaxIncrement; } catch { }
                // A zero fallback for MaxIncrement, MaxStep and StepSize cannot be told apart from
                // a real zero.
                return 0;
            }
        }
        public int MaxStep
        {
            get
            {
                try { return AFocuser.MaxStep; } catch { }
                return 0;
            }
        }
        public int Position
        {
            get
            {
                // A driver error reaches the caller, as no fallback can pass for a position.
                return AFocuser.Position;
            }
        }
        public double StepSize
        {
            get
            {
                try { return AFocuser.StepSize; } catch { }
                return 0;
            }
        }
        public bool TempComp
        {
            get
            {
                try { return AFocuser.TempComp; } catch { }
                return false;
            }
            set
            {
                try { AFocuser.TempComp = value; } catch { }
            }
        }
        public bool TempCompAvailable
        {
            get
            {
                try { return AFocuser.TempCompAvailable; } catch { }
                return false;
            }
        }
        public double Temperature
        {
            get
            {
                try { return AFocuser.Temperature; } catch { }
                // -999 is the fallback for an unreadable temperature; callers must treat it as no
                // reading, not a real value.
                return -999;
            }
        }
        #endregion

        #region Methods
        public void Halt()
        {
            try { AFocuser.Halt(); } catch { }
        }
        public void Move(int position)
        {
            // A failed move is silent; callers learn of it only by reading Position afterwards.
            try { AFocuser.Move(position); } catch { }
        }
        public void SetupDialog()
        {
            try { AFocuser.SetupDialog(); } catch { }
        }
        #endregion
    }
}

namespace Agilent.CommonBaseband.HWControl
{
	/// <summary>
	/// RegisterBase Summary.
	/// </summary>
	public abstract class RegisterBase
	{
		protected IPort ioPort;
		protected uint target;
		/// <summary>
		/// When true, Write and Apply leave the hardware and the local value alone.
		/// </summary>
		protected bool locked;
		protected bool dirty = true;	// Initialises as dirty so client can do a complete writethrough on the first Apply

		public RegisterBase(IPort ioPort, uint target)
		{
			this.ioPort = ioPort;
			this.target = target;
		}

		/// <summary>
		/// Setting this true makes the next Apply write even if no field changed.
		/// </summary>
		internal bool NeedApply
		{
			get { return dirty; }
			set { dirty = value; }
		}
		
		/// <summary>
		/// Changing this redirects later reads and writes; the held value is kept.
		/// </summary>
		internal uint Target
		{
			get { return target; }
			set { target = value; }
		}
	}
}

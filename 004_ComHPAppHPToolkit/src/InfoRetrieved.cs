using System;

namespace Com.HP.App.HPToolkit {
    /// <summary>
    /// Simple event delegate specification to be called when an async job completes.
    /// </summary>
    public delegate void InfoRetrieved(object sender, EventArgs e);

	/// <summary>
	/// Simple event delegate specification to be called when an async job completes.
	/// </summary>
	public delegate void ProductInfoRetrieved(object sender, EventArgs e);
}

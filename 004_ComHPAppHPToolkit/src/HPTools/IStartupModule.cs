using System.Collections;

namespace Com.HP.App.HPTools
{
	/// <summary>
	/// A module that a host program initializes with the other modules and shuts down at exit.
	/// </summary>
	public interface IStartupModule
	{
		void InitializeModule(Hashtable modules);

		void ShutDown();

		bool ModuleDisposed { get; }
	}
}

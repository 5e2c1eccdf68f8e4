namespace Com.HP.App.HPToolkit
{
	using System;

	public class AgeKeeper
	{
		protected int m_lastAccess;

		public AgeKeeper()
		{	
			this.Touch();
		}

		public void Touch()
		{
			m_lastAccess = Environment.TickCount;
		}


		///<summary>This method returns a value of true if the maximum age is less than or equal to the associated
		///       time for this object.  If it is greater, it will return a value of false.</summary>


		///maximum age to be permitted in milliseconds.
		public bool IsExpired(int maxAge)
		{
			bool isExpired = false;
			
			int tickDiff = Environment.TickCount - m_lastAccess;
			
			// if the tickDiff is too soon to be considered expired, return false
			if (maxAge <= tickDiff)
				isExpired = true;

			return isExpired;
		}

		/// <summary>Returns the age associated with this object.</summary>
		public int GetAge()
		{
			int tickDiff = Environment.TickCount - m_lastAccess;
			return tickDiff;
		}
	}
}

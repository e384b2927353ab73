/*
 * Carries an integer id and an arbitrary object as event data; both are plain read-write
 * properties with no checks.
 */
using System;

namespace EVVETIA.GEN.Tools
{
	/// <summary>
	/// Event data carrying an identifier and an associated object.
	/// </summary>
	public class SymelorEventArgs : EventArgs
	{
		private object m_obj;
		private int m_intID;

		public object Obj
		{
			get{return m_obj;}
			set{m_obj = value;}
		}

		public int ID
		{
			get{return m_intID;}
			set{m_intID = value;}
		}
	}
}

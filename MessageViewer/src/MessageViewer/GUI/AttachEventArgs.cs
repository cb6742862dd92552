/*
 * Carries which attachment, by index, a user acted on and the requested action: run, open with, or
 * save. Both values are fixed at construction.
 */
namespace MessageViewer.GUI 
{
	public class AttachEventArgs : System.EventArgs 
	{
		public enum TypeEvent {Run,OpenWith,Save}
		private readonly TypeEvent _type;
		private readonly int _index;

		public AttachEventArgs(int index, TypeEvent type) 
		{
			this._type = type;
			this._index = index;
		}

		public int Index 
		{
			get 
			{
				return this._index;
			}
		}


		public TypeEvent Type 
		{
			get 
			{
				return this._type;
			}
		}
	}
}

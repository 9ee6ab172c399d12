namespace JaldeBex.Marshal
{
	/// <summary>
	/// Object that is told by its pins when one of them is released.
	/// </summary>
	public interface IUnpinnable
	{
		/// <summary>
		/// Releases one pin on the object. Called by the pin under the object's sync object.
		/// </summary>
		void Unpin();
	}
}

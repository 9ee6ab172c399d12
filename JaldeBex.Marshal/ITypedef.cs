namespace JaldeBex.Marshal
{
	/// <summary>
	/// Implemented by the typedef types of generated assemblies, which wrap a value of the type
	/// they define a new name for.
	/// </summary>
	public interface ITypedef<TYPE>
	{
		/// <summary>
		/// Gets the wrapped value.
		/// </summary>
		TYPE Value { get; }
	}
}

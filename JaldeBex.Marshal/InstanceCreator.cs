using System;
using System.Reflection;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Creates instances of class.
	/// </summary>
	internal static class InstanceCreator
	{
		/// <summary>
		/// Can call Activator.CreateInstance, which requires full dotnet.
		/// </summary>
		static readonly bool CanCallCreateInstance = GetCanCallCreateInstance();

		/// <summary>
		/// Tests if the OS is full .NET environment.
		/// </summary>
		static bool GetCanCallCreateInstance()
		{
			return OSTester.IsFullDotNetMachine();
		}

		/// <summary>
		/// Creates an instance of the specified type.
		/// </summary>
		/// <param name="type">Type.</param>
		public static object CreateInstance(Type type, params object[] values)
		{
			// Where Activator.CreateInstance may be used it is preferred. Otherwise a constructor
			// is found that exactly matches the runtime argument types.
			if(CanCallCreateInstance)
				return CreateInstanceInternal(type, values);
			else
			{
				var types = new Type[values.Length];
				var i = 0;
				foreach(var item in values)
				{
					// Every argument must be non-null, because its runtime type picks the
					// constructor. A constructor that takes a base type of an argument is not
					// found.
					types[i] = item.GetType();
					++i;
				}
				var constructor = type.GetConstructor(types);
				if(constructor == null)
					throw new MissingMethodException("Unable to find constructor");
				return constructor.Invoke(values);
			}
		}

		/// <summary>
		/// Internal create instance method.
		/// </summary>
		/// <param name="type">Type.</param>
		/// <param name="values">Values.</param>
		static object CreateInstanceInternal(Type type, params object[] values)
		{
			return Activator.CreateInstance(type, values);
		}
	}
}

/*
 * Emits IL that shows a message box naming the exported assembly, calling the MessageBox.Show
 * overload that takes text, caption, buttons and icon, which is looked up once when the class is
 * first used.
 */
using System;
using System.Reflection.Emit;
using System.Reflection;
using System.Windows.Forms;

namespace JaldeBex.Export
{
	internal static class TrialMessageWriter
	{
		/// <summary>
		/// The first Format call puts a literal {0} and a line break into the text, and Write later
		/// fills that {0} with the assembly name.
		/// </summary>
		private static readonly string Message = String.Format("The {0} assembly was produced by a trial version of JaldeBex.{1}Please visit http://www.vendor.example/purchasing.aspx to purchase a license", "{0}", Environment.NewLine);
		private static readonly string Caption = "JaldeBex";
		

		public static void Write(ILGenerator ilGenerator, string assemblyName)
		{
			ilGenerator.Emit(OpCodes.Ldstr, string.Format(Message, assemblyName));
			ilGenerator.Emit(OpCodes.Ldstr, Caption);
			// These two constants are pushed as the buttons and icon arguments of the Show
			// overload.
			ilGenerator.Emit(OpCodes.Ldc_I4, 0);
			ilGenerator.Emit(OpCodes.Ldc_I4, 64);
			ilGenerator.Emit(OpCodes.Call, MessageBoxShowMethodInfo);
			// Discards the dialog result Show leaves on the stack, so the emitted code keeps a
			// balanced stack.
			ilGenerator.Emit(OpCodes.Pop);
		}

		private static MethodInfo GetMessageBoxShowMethodInfo()
		{
			Type type = typeof(MessageBox);
			MethodInfo mi = type.GetMethod("Show", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string), typeof(string), typeof(MessageBoxButtons), typeof(MessageBoxIcon) }, null);
			if(mi == null)
				throw new ApplicationException("Unable to find MessageBox.Show method");

			return mi;
		}

		/// <summary>
		/// Initialised after Message and Caption in text order; if the lookup throws, first use of
		/// the class fails with a TypeInitializationException.
		/// </summary>
		private static MethodInfo MessageBoxShowMethodInfo = GetMessageBoxShowMethodInfo();
	}
}

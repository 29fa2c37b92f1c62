/*
 * The docking theme of the main window. DockPanelSuite 3 has no skin setter and ships no usable
 * theme in its main package (the themes are separate packages that are not served), so this
 * theme takes the package's own built-in parts, which DockPanel refuses only under their own
 * theme type.
 */
using System;
using System.Reflection;

using WeifenLuo.WinFormsUI.Docking;

namespace TranslationEditor3
{
	internal class PlainDockTheme : ThemeBase
	{
		public PlainDockTheme()
		{
			Type builtin = typeof(DockPanel).Assembly.GetType("WeifenLuo.WinFormsUI.Docking.DefaultTheme");
			ThemeBase defaults = (ThemeBase)Activator.CreateInstance(builtin, true);
			foreach (PropertyInfo p in typeof(DockPanelExtender).GetProperties())
			{
				if (p.CanRead && p.CanWrite)
					p.SetValue(Extender, p.GetValue(defaults.Extender, null), null);
			}
			foreach (PropertyInfo p in typeof(ThemeBase).GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				MethodInfo setter = p.GetSetMethod(true);
				if (p.CanRead && setter != null && p.Name != "Extender")
					setter.Invoke(this, new object[] { p.GetValue(defaults, null) });
			}
		}
	}
}

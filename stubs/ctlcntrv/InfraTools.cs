// Stand-in for the host's infrastructure: its policies (read from environment variables of the
// same name), its texts, its skin folder, and its helpers for windows and focus.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;

namespace ControlCenter
{
	public static class InfraTools
	{
		static readonly Dictionary<string, string> _strings = new Dictionary<string, string>
		{
			{ "ApplicationLauncher", "Application Launcher" },
			{ "ApplicationLauncherDesc", "Start programs, web registrations and system functions with a finger." },
			{ "ApplicationLauncherInstr", "Click a finger to choose what it starts, or drop a file or a function onto a finger." },
			{ "EnrollMoreFinger", "Enroll more fingers" },
			{ "ReplaceApplication", "This finger already starts something. Do you want to replace it?" },
			{ "Caption", "Application Launcher" },
			{ "BiomenuFinger", "This finger stays free for the biometric menu." },
			{ "AppFingerVerified", "Finger verified" },
			{ "AppKeyPressed", "pressed" },
			{ "AppLabelFile", "File:" },
			{ "AppLabelFunction", "Function:" },
			{ "AppLabelWebReg", "Web registration:" },
			{ "AppLaunchFileSelSpec", "Programs (*.exe)|*.exe|All files (*.*)|*.*" },
			{ "DeleteApplication", "Do you want to delete this entry?" },
			{ "PbRootFolder", "Password bank" }
		};

		/// <summary>
		/// A policy is the environment variable of its name, converted to T; without one, the
		/// default.
		/// </summary>
		public static T GetPolicy<T>(string name, T defaultValue)
		{
			string value = Environment.GetEnvironmentVariable(name);
			if (value == null)
				return defaultValue;
			return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}

		public static T GetUserPolicy<T>(string name, T defaultValue)
		{
			return GetPolicy(name, defaultValue);
		}

		/// <summary>
		/// A key without a text gives the key itself.
		/// </summary>
		public static string GetString(string key)
		{
			string text;
			return _strings.TryGetValue(key, out text) ? text : key;
		}

		public static void ShowError(Window owner, Exception ex)
		{
			MessageBox.Show(owner, ex.Message, GetString("Caption"), MessageBoxButton.OK, MessageBoxImage.Error);
		}

		/// <summary>
		/// The window moves when its background is dragged.
		/// </summary>
		public static void PrepareForDragging(Window window)
		{
			window.MouseLeftButtonDown += delegate { window.DragMove(); };
		}
	}

	public static class Constants
	{
		/// <summary>
		/// The policy that names the upgrade page.
		/// </summary>
		public const string UpgradeWebPage = "UpgradeWebPage";
		public const string UpgradeWebPageDefault = "http://localhost/upgrade";
	}

	public static class UnmanagedUtils
	{
		public static int InfraGetLangId()
		{
			return CultureInfo.CurrentUICulture.LCID;
		}
	}

	public static class FocusHelper
	{
		public static void Focus(UIElement element)
		{
			element.Focus();
		}
	}

	public static class Skin
	{
		/// <summary>
		/// The folder Skin beside this assembly.
		/// </summary>
		public static string GetSkinPath()
		{
			return Path.Combine(Path.GetDirectoryName(typeof(Skin).Assembly.Location), "Skin");
		}
	}
}

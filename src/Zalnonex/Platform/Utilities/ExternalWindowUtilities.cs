using System.Xml;
using UnityEngine;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.Utilities
{
	/// <summary>
	/// Opens addresses outside the player and names what an interaction launches outside it (the virtual trainer).
	/// </summary>
	public static class ExternalWindowUtilities
	{
		/// <summary>
		/// Opens the address in a window outside the player (the browser).
		/// </summary>
		public static void Show(string url)
		{
			Application.OpenURL(url);
		}

		/// <summary>
		/// The file the interaction launches.
		/// </summary>
		public static string GetUnityInteractionFile(XmlNode interaction)
		{
			return interaction.GetString("file");
		}

		/// <summary>
		/// The procedures PDF of the branch the interaction belongs to ("_" when there is none).
		/// </summary>
		public static string GetUnityInteractionPdf(XmlNode interaction)
		{
			return Main.Instance.CreateProceduresPdfFileNameForVirtualTrainer(interaction);
		}

		/// <summary>
		/// The setup the interaction starts with.
		/// </summary>
		public static string GetUnityInteractionSetup(XmlNode interaction)
		{
			return interaction.GetString("setup");
		}
	}
}

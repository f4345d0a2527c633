using System;
using System.Collections.Generic;
using System.Xml;
using TMPro;
using UnityEngine;

namespace Zalnonex.Platform.ExternalInteractions
{
	/// <summary>
	/// An interaction made outside the platform and hosted by a media item of type interaction.
	/// The host sets it up, calls Initialize, waits for OnReadyToDisplay, then calls Display.
	/// </summary>
	public interface IExternalInteraction
	{
		event Action<IExternalInteraction> OnReadyToDisplay;
		event Action<IExternalInteraction> OnDisplayStarted;
		event Action<IExternalInteraction> OnDisplayComplete;
		event Action<string, string, bool, Action> OnShowRemediation;
		event Action<string, string, Action, Action> OnShowOkCancel;
		event Action<IExternalInteraction> OnInstructionsRequested;
		event Action<ExternalInteractionButtonMessage> OnButtonMessage;
		event Action<int> OnJumpToStep;

		string path { set; }
		XmlNode fullThemeXml { set; }
		XmlNode localThemeXml { set; }
		XmlNode xml { set; }
		TMP_FontAsset fontAsset { set; }
		float depth { set; }
		Rect viewportRect { set; }
		bool requiresInteractionIcon { get; }

		void Initialize();
		void Destroy();
		void Display();
		List<ExternalInteractionInstruction> GetInteractionInstructions(string mainInstructionText);
	}
}

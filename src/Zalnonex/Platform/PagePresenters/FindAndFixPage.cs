using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Zalnonex.Platform.Controls;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.PageContentObjects;

namespace Zalnonex.Platform.PagePresenters
{
	/// <summary>
	/// The learner finds the faults on the page's media: its find_and_fix_target controls (with an @ID; each glows while hovered
	/// and shows its caption). A fault clicked is found and fixed: its control is marked visited, showing its visited image (the
	/// part as it should be). The interaction is complete once every fault is found.
	/// </summary>
	public class FindAndFixPage : PagePresenterBase
	{
		private const string FIND_AND_FIX_TARGET_TYPE = "find_and_fix_target";

		private List<int> _foundFaults = new List<int>();

		protected override void Start()
		{
			base.Start();

			ProcessXml(xml, true);
		}

		protected override void PostProcessNode(XmlNode child, GameObject currentObject)
		{
			if (currentObject != null && currentObject.TryGetComponent<LoadedMedia>(out LoadedMedia loadedMedia))
			{
				loadedMedia.OnControlClickHotspot += OnControlClickHotspot;
			}
		}

		private int numberOfFaults
		{
			get { return xml.SelectNodes("media/control[@type='" + FIND_AND_FIX_TARGET_TYPE + "']").Count; }
		}

		private void OnControlClickHotspot(Control target)
		{
			if (completed || target.xml.GetString("@type") != FIND_AND_FIX_TARGET_TYPE || _foundFaults.Contains(target.idNumber))
			{
				return;
			}

			_foundFaults.Add(target.idNumber);
			target.MarkAsVisited();
			Sound.PlaySoundEffect(this, Sound.SoundEffectType.CorrectAnswer, fullThemeXml);

			if (_foundFaults.Count >= numberOfFaults)
			{
				DispatchInteractionComplete();
				DispatchShowInteractionInstructions(false);
			}
		}

		public override bool requiresInteractionIcon
		{
			get { return true; }
		}

		public override List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
		{
			List<InteractionInstruction> interactionInstructions = new List<InteractionInstruction>();

			if (!completed)
			{
				interactionInstructions.AddRange(base.GetInteractionInstructions(mainInstructionText));
				if (interactionInstructions.Count == 0)
				{
					interactionInstructions.AddRange(GetDefaultInstructions(mainInstructionText));
				}
			}

			return interactionInstructions;
		}
	}
}

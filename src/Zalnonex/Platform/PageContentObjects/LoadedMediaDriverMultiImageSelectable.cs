/*
 * Shows a set of tabbed media pages one at a time inside a shared container, and tracks when
 * enough has been seen to release the interaction trap. LoadMedia builds one LoadedMedia child per
 * tab node, in XML order. It waits for every child to report ready, then sizes the container
 * texture and selects the default tab in Complete. Tab numbers are 1-based, and the child at
 * sibling index n-1 is the same object as _loadedMedia[n-1]. Each tab change goes through the
 * currentImageNumber setter, which switches visibility and video playback and then re-checks
 * completion against the unvisited required tabs and unvisited branches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Zalnonex.Platform.Controls;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.PageContentObjects.MediaTypes;
using Zalnonex.Platform.Audio;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.ResourceManagement;
using Zalnonex.Platform.DataTracking;
using Zalnonex.Platform.ControlMediaProperties;
using Zalnonex.Platform.ControlMediaProperties.LogicalExpression;
using Zalnonex.Platform.Events;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Accessibility;

namespace Zalnonex.Platform.PageContentObjects
{
	public abstract class LoadedMediaDriverMultiImageSelectable : LoadedMediaDriverMultiImage, ISelectableImage, IBranchingControls, IBranchingHighlight, IBranchingZonepop
	{
		/// <summary>
		/// 1-based number of the shown tab; 0 until Complete applies the default tab.
		/// </summary>
		protected int _currentImageNumber;
		/// <summary>
		/// 1-based numbers of non-optional tabs not yet shown; this and _unvisitedBranchNumbers
		/// must both be empty before the trap is released.
		/// </summary>
		protected List<int> _unvisitedImageNumbers;
		/// <summary>
		/// One entry per tab in XML order, matching the child order under imagesContainer.
		/// </summary>
		protected List<LoadedMedia> _loadedMedia;
		
		/// <summary>
		/// Distinct branch numbers from the controls of every tab that have not yet been
		/// highlighted.
		/// </summary>
		private List<int> _unvisitedBranchNumbers;
		/// <summary>
		/// Tab numbers already seen by RequestInteractionInstructions, so each tab schedules its
		/// instructions at most once.
		/// </summary>
		private List<int> _visitedImageNumbersMemo = new List<int>();

		protected override void Awake()
		{
			base.Awake();

			_currentImageNumber = 0;
			_unvisitedImageNumbers = new List<int>();
			_loadedMedia = new List<LoadedMedia>();
			_unvisitedBranchNumbers = new List<int>();
		}

		protected override void Start()
		{
			base.Start();
		}

		protected override void LoadMedia(XmlNode loadedXml)
		{
			XmlNodeList tabNodes = loadedXml.SelectNodes("tabs/tab");
			// counter first counts tabs while they are built, then counts down as each child
			// reports ready; reaching 0 means every child is ready.
			int counter = 0;

			Action<PageContentObject> onReadyToDisplay = null;
			onReadyToDisplay = target =>
			{
				// Unsubscribes itself so a repeated ready event from the same child cannot
				// decrement the counter twice.
				target.OnReadyToDisplay -= onReadyToDisplay;
				counter--;

				target.Display();

				if(counter == 0)
				{
					// With no tab nodes this handler never runs, so the sizing and Complete are
					// not reached from this path.
					GetDefaultTextureSizeFromLoadedMedia();
				}
			};

			foreach(XmlNode tabNode in tabNodes)
			{
				XmlNodeList controlNodes = tabNode.SelectNodes("media/control");

				foreach(XmlNode controlNode in controlNodes)
				{
					// Branches from every tab are collected up front, so branches on tabs not yet
					// shown still block completion.
					if(controlNode.NodeHasValue("@branch"))
					{
						_unvisitedBranchNumbers.AddUnique(controlNode.GetInt("@branch"));
					}
				}

				LoadedMedia loadedMedia;
				{
					counter++;

					// Optional tabs still get a number and a child but are not required; for tabs
					// A, optional B and C the required set is {1, 3}.
					if(!tabNode.GetBool("@optional", false))
					{
						_unvisitedImageNumbers.Add(counter);
					}

					GameObject loadedMediaGameObject = new GameObject();
					loadedMedia = loadedMediaGameObject.AddComponent<LoadedMedia>();
					loadedMedia.fullThemeXml = fullThemeXml;
					loadedMedia.localThemeXml = graphicsLocalThemeXml;
					loadedMedia.xml = tabNode.SelectSingleNode("media");
					loadedMedia.graphicsPath = graphicsPath;
					loadedMedia.xmlsPath = xmlsPath;
					loadedMedia.allowShowAltText = true;
					loadedMedia.allowZoom = true;
					loadedMedia.startVisible = true;
					loadedMedia.useTransition = false;
					AddSubMediaControlBranchListeners(loadedMedia);
					loadedMedia.OnControlClickNext += OnControlClickNext;
					loadedMedia.OnControlClickPrevious += OnControlClickPrevious;
					loadedMedia.OnControlClickJump += OnControlClickJump;
					// Parenting order sets the sibling indices that SwitchDisplay and
					// numberOfImages treat as tab positions.
					loadedMediaGameObject.transform.SetParent(imagesContainer.transform, false);

					loadedMedia.OnReadyToDisplay += onReadyToDisplay;

					loadedMedia.visible = false;

					_loadedMedia.Add(loadedMedia);
				}
			}
		}

		private void GetDefaultTextureSizeFromLoadedMedia()
		{
			// get the textureSize from each of the loaded medias
			Vector2 defaultTextureSize = new Vector2(0, 0);
			foreach (LoadedMedia media in _loadedMedia)
			{
				defaultTextureSize.x = Mathf.Max(defaultTextureSize.x, media.textureSize.x);
				defaultTextureSize.y = Mathf.Max(defaultTextureSize.y, media.textureSize.y);
			}
			// to come up with the defaultTextureSize of the container, we need to determine
			// whether the aspect ratio is going to be wider or taller relative to the defaultTextureSize
			if (_loadedMedia.Count > 0)
			{
				int count    = 0;
				float aspect = 0;
				foreach (LoadedMedia media in _loadedMedia)
				{
					count++;
					aspect += media.aspectRatio;
				}
				// Example: an 800x600 tab (aspect 1.33) and a 400x800 tab (aspect 0.5) give a
				// maximum of 800x800 and a mean aspect of about 0.92; since x is not greater than
				// y, x becomes 800 * 0.92 ≈ 733, giving 733x800.
				aspect /= count;
				if (defaultTextureSize.x > defaultTextureSize.y)
				{
					defaultTextureSize.y = defaultTextureSize.x / aspect;
				}
				else
				{
					defaultTextureSize.x = defaultTextureSize.y * aspect;
				}
			}

			Complete(defaultTextureSize);
		}

		protected override void Complete(Vector2 defaultTextureSize)
		{
			texture = CreateTextureFromXml(defaultTextureSize.x, defaultTextureSize.y, false);
			// Assigning the property, not the field, shows the default tab and counts it as
			// visited.
			currentImageNumber = xml.GetInt("@default_tab", 1);
			DispatchReadyToDisplay();
		}

		private void OnControlClickNext(Control target)
		{
			MoveToNextImage();
		}

		private void OnControlClickPrevious(Control target)
		{
			MoveToPreviousImage();
		}

		private void OnControlClickJump(Control target)
		{
			MoveToImage(target.jumpTargetNumber);
		}

		/// <summary>
		/// Counts container children, which is the tab count once LoadMedia has run; it is 0 if the
		/// container is missing.
		/// </summary>
		public int numberOfImages
		{
			get
			{
				if(imagesContainer != null && imagesContainer.transform != null)
				{
					return imagesContainer.transform.childCount;
				}
				else
				{
					return 0;
				}
			}
		}

		public int currentImageNumber
		{
			get
			{
				return _currentImageNumber;
			}
			set
			{
				// No range check is made: a value outside 1..numberOfImages hides every child,
				// because no child has the matching sibling index.
				int currentImageNumber = _currentImageNumber;

				_currentImageNumber = value;

				SwitchDisplay(currentImageNumber, value);

				// Completion is re-checked on every assignment, even when the value is unchanged.
				CheckIfComplete();
			}
		}

		protected virtual void SwitchDisplay(int currentImageNumber, int newImageNumber)
		{
			foreach(Transform child in imagesContainer.transform)
			{
				if(child.GetSiblingIndex() == newImageNumber - 1)
				{
					child.gameObject.GetComponent<LoadedMedia>().visible = true;

					// Auto-start defaults to on; a video on the shown tab restarts from frame 1,
					// but is left alone in screenshot mode.
					if (!PlatformSettings.screenshotMode && child.gameObject.GetComponent<LoadedMedia>().xml.GetBool("@auto_start", true))
					{
						LoadedMediaDriverVideo loadMediaDriverVideo = child.gameObject.GetComponent<LoadedMediaDriverVideo>();
						if(loadMediaDriverVideo != null)
						{
							loadMediaDriverVideo.currentFrame = 1;
							loadMediaDriverVideo.Play();
						}
					}
				}
				else
				{
					child.gameObject.GetComponent<LoadedMedia>().visible = false;

					// Hidden tabs have their video stopped, so only the shown tab can play.
					LoadedMediaDriverVideo loadMediaDriverVideo = child.gameObject.GetComponent<LoadedMediaDriverVideo>();
					if(loadMediaDriverVideo != null)
					{
						loadMediaDriverVideo.Stop();
					}
				}
			}
		}

		public virtual void MoveToNextImage()
		{
			// Wraps around: with 3 tabs, moving next from 3 gives 1.
			if(currentImageNumber == imagesContainer.transform.childCount)
			{
				currentImageNumber = 1;
			}
			else
			{
				currentImageNumber = currentImageNumber + 1;
			}
		}

		public virtual void MoveToPreviousImage()
		{
			// Wraps the other way: moving back from 1 gives the last tab.
			if(currentImageNumber == 1)
			{
				currentImageNumber = imagesContainer.transform.childCount;
			}
			else
			{
				currentImageNumber = currentImageNumber - 1;
			}
		}

		public void MoveToImage(int imageNumber)
		{
			currentImageNumber = imageNumber;
		}

		protected LoadedMedia GetLoadedMedia(int imageNumber)
		{
			// Maps 1-based tab numbers to list indices; 0, negative numbers and numbers past the
			// end give null.
			if(imageNumber > 0 && imageNumber <= _loadedMedia.Count)
			{
				return _loadedMedia[imageNumber - 1];
			}

			return null;
		}

		protected void CheckIfComplete()
		{
			// Marks the current tab as visited; the trap is released only when both the
			// required-tab list and the branch list are empty.
			if(_unvisitedImageNumbers.Contains(_currentImageNumber))
			{
				_unvisitedImageNumbers.Remove(_currentImageNumber);

				if(_unvisitedImageNumbers.Count == 0 && _unvisitedBranchNumbers.Count == 0)
				{
					DispatchTrapReleased();
				}
			}
			else if(_unvisitedImageNumbers.Count == 0 && _unvisitedBranchNumbers.Count == 0)
			{
				DispatchTrapReleased();
			}
		}

		public override void ModifyCallout(string labelName, string labelValue = null, string labelTextColor = null)
		{
			foreach(LoadedMedia media in _loadedMedia)
			{
				media.ModifyCallout(labelName, labelValue, labelTextColor);
			}
		}

		public override bool paused
		{
			get
			{
				return base.paused;
			}
			set
			{
				base.paused = value;

				// Pausing reaches every tab's driver, but resuming restarts only the current tab's
				// driver, so hidden tabs stay paused.
				if(paused)
				{
					foreach(LoadedMedia loadedMedia in _loadedMedia)
					{
						loadedMedia.GetComponent<LoadedMediaDriver>().paused = true;
					}
				}
				else
				{
					LoadedMedia loadedMedia = GetLoadedMedia(currentImageNumber);
					if(loadedMedia != null)
					{
						loadedMedia.GetComponent<LoadedMediaDriver>().paused = false;
					}
				}
			}
		}

		public bool HasControlForBranch(int branchNumber)
		{
			// Assumes currentImageNumber names a loaded tab; the current tab is checked before the
			// scan of all tabs.
			if(GetLoadedMedia(currentImageNumber).HasControlForBranch(branchNumber))
			{
				return true;
			}

			foreach(LoadedMedia loadedMedia in _loadedMedia)
			{
				if(loadedMedia.HasControlForBranch(branchNumber))
				{
					return true;
				}
			}

			return false;
		}

		public Rect ControlRectBranch(int branchNumber)
		{
			if(GetLoadedMedia(currentImageNumber).HasControlForBranch(branchNumber))
			{
				return GetLoadedMedia(currentImageNumber).ControlRectBranch(branchNumber);
			}

			foreach(LoadedMedia loadedMedia in _loadedMedia)
			{
				if(loadedMedia.HasControlForBranch(branchNumber))
				{
					return loadedMedia.ControlRectBranch(branchNumber);
				}
			}

			return Rect.zero;
		}

		public List<Control> ControlsForBranch(int branchNumber)
		{
			List<Control> controls = new List<Control>();

			// Controls come from one tab only: the current tab if it has the branch, otherwise the
			// first tab that does.
			if(GetLoadedMedia(currentImageNumber).HasControlForBranch(branchNumber))
			{
				controls.AddRange(GetLoadedMedia(currentImageNumber).ControlsForBranch(branchNumber));
			}
			else
			{
				foreach(LoadedMedia loadedMedia in _loadedMedia)
				{
					if(loadedMedia.HasControlForBranch(branchNumber))
					{
						controls.AddRange(loadedMedia.ControlsForBranch(branchNumber));
						break;
					}
				}
			}

			return controls;
		}

		public void HighlightBranch(int branchNumber, bool respondingToControl)
		{
			// The branch counts as visited before any tab switch, and a switch below re-checks
			// completion again through the setter.
			_unvisitedBranchNumbers.Remove(branchNumber);
			CheckIfComplete();

			if(!GetLoadedMedia(currentImageNumber).HasControlForBranch(branchNumber))
			{
				for(int i = 0; i < _loadedMedia.Count; i++)
				{
					if(GetLoadedMedia(i + 1).HasControlForBranch(branchNumber))
					{
						currentImageNumber = i + 1;
						break;
					}
				}
			}
		}

		public void UnhighlightAllBranches()
		{

		}

		public void ShowZonePopThrobber(int branchNumber)
		{
			// If the current tab lacks the branch, the view first switches to the first tab that
			// has it, which also counts that tab as visited.
			if(GetLoadedMedia(currentImageNumber).HasControlForBranch(branchNumber))
			{
				GetLoadedMedia(currentImageNumber).ShowZonePopThrobber(branchNumber);
			}
			else
			{
				for(int i = 0; i < _loadedMedia.Count; i++)
				{
					if(GetLoadedMedia(i + 1).HasControlForBranch(branchNumber))
					{
						currentImageNumber = i + 1;
						GetLoadedMedia(currentImageNumber).ShowZonePopThrobber(branchNumber);
						break;
					}
				}
			}
		}

		public void HideAllZonepopThrobbers()
		{
			foreach(LoadedMedia loadedMedia in _loadedMedia)
			{
				loadedMedia.HideAllZonepopThrobbers();
			}
		}

		public void ShowAllZonepopThrobbers(bool allowRandomNavigation)
		{
			foreach(LoadedMedia loadedMedia in _loadedMedia)
			{
				loadedMedia.ShowAllZonepopThrobbers(allowRandomNavigation);
			}
		}

		public override void MediaControlCommand(MediaControl.Command command, int mediaId, int mediaCommandFrame)
		{
			// Commands are ignored unless their id equals this object's @mediaID (-1 when absent);
			// for GotoTab the frame argument is used as a 1-based tab number.
			int recvMediaId = xml.GetInt("@mediaID", -1);
			if(recvMediaId == mediaId)
			{
				if(command == MediaControl.Command.GotoTab)
				{
					MoveToImage(mediaCommandFrame);
				}
			}
		}

		protected void RequestInteractionInstructions(int currentImageNumber, int newImageNumber, float delay = 0.01f)
		{
			delay = Mathf.Max(0.01f, delay);

			// A revisited tab only cancels a pending request and dismisses shown instructions; it
			// never schedules new ones.
			if (_visitedImageNumbersMemo.Contains(newImageNumber))
			{
				if (currentImageNumber != newImageNumber)
				{
					CancelInvoke("RequestInteractionInstructions");
                    DismissInteractionInstructions();
                    return;
				}
			}
			else
			{
				_visitedImageNumbersMemo.Add(newImageNumber);

				// A first visit is recorded even when nothing is scheduled, for example when the
				// old number is still 0 before the default tab is set.
				if (currentImageNumber >= 1 && currentImageNumber != newImageNumber)
				{
					CancelInvoke("RequestInteractionInstructions");
					DismissInteractionInstructions();
					// Invoke by name runs the parameterless overload after the delay, and that
					// overload reads currentImageNumber at that time, not the number passed here.
					Invoke("RequestInteractionInstructions", delay);
				}
			}
		}

		private void RequestInteractionInstructions()
		{
			List<InteractionInstruction> newInteractionInstructions = GetCurrentImageInteractionInstructions();

			if (newInteractionInstructions.Count > 0)
			{
				RequestInteractionInstructions(newInteractionInstructions);
			}
		}

		protected List<InteractionInstruction> GetCurrentImageInteractionInstructions()
		{
			var newInteractionInstructions = new List<InteractionInstruction>();

			if (imagesContainer != null)
			{
				// Yields an empty list when the container is missing or the current number names
				// no tab.
				LoadedMedia child = GetLoadedMedia(currentImageNumber);
                if (child != null)
				{
					newInteractionInstructions.AddRange(child.GetComponent<LoadedMedia>().GetInteractionInstructions(""));
                }
			}

			return newInteractionInstructions;
		}

		protected void ScreenReaderAnnounceCurrentMedia()
		{
			if(ScreenReader.Instance != null)
			{
				var currentMedia = GetLoadedMedia(currentImageNumber);
				string announcement = "";

				// The XPath tab index is 1-based like currentImageNumber, so tabs/tab[2] is the
				// second tab.
				if (loadedXml != null && currentImageNumber > 0 && currentImageNumber <= loadedXml.SelectNodes("tabs/tab").Count)
				{
					// load the separator text
					string separator = fullThemeXml.GetString("accessibility/announcements/separator/display_text");
					string ofWord    = fullThemeXml.GetString("accessibility/announcements/of_word/display_text");
					XmlNode tabNode = loadedXml.SelectSingleNode("tabs/tab[" + currentImageNumber + "]");

					// get the tab title if either controls or title are turned on
					if (xml.GetBool("@show_controls", true) || xml.GetBool("@show_title", true))
					{
						// The title is left out only when both @show_controls and @show_title are
						// false.
						announcement = announcement.Join(tabNode.GetString("title"), separator);
					}

					// Example: tab 2 of 3 titled Map yields the title, then 2, the theme's of word
					// and 3, joined with the theme separator; the total comes from numberOfImages,
					// not from the XML.
					announcement = announcement.Join(currentImageNumber + " " + ofWord + " " + numberOfImages, separator);
				}

				// Nothing is announced when the current number names no tab.
				if(currentMedia != null)
				{
					ScreenReader.Instance.AnnounceAllChildrenDelayed(currentMedia.gameObject, announcement, null, false);
				}
			}
		}
	}
}

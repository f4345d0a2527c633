using System;
using System.Reflection;
using System.Xml;
using UnityEngine;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Mobile.Lms;
using Zalnonex.Platform.UserInterface.Windows;

namespace Zalnonex.Platform.Utilities
{
	/// <summary>
	/// The student's place in a course: kept on this computer (PlayerPrefs, one key a field) and sent to the LMS.
	/// </summary>
	public static class BookmarkUtilities
	{
		private const string KEY_PREFIX = "bookmark_";
		private const string CONTINUE_TITLE_XPATH = "mobile/dialog_boxes/continue_ok_cancel/title/display_text";
		private const string CONTINUE_MESSAGE_XPATH = "mobile/dialog_boxes/continue_ok_cancel/message/display_text";
		private const string CONTINUE_LOCATION_XPATH = "mobile/dialog_boxes/continue_ok_cancel/location/display_text";

		public class Bookmark
		{
			public string selectedUnitName;
			public string selectedLetterVersion;
			public string selectedEditionNumber;
			public string selectedXtype;
			public string selectedLapNumber;
			public string selectedThemeName;
			public string jumpSoaNumber;
			public string jumpPageNumber;
			public string jumpBranchNumber;
			public string jumpBranchPartNumber;
			public string contentUrl;
			public string passcode;
			public string courseId;
			public string contentId;
			public string moduleTitle;

			/// <summary>
			/// Whether the bookmark names a whole course location, so that a start screen without the LMS can open it.
			/// </summary>
			public bool isValidForNonMobile
			{
				get
				{
					return !string.IsNullOrEmpty(selectedThemeName) && !string.IsNullOrEmpty(selectedUnitName) && !string.IsNullOrEmpty(selectedLetterVersion)
						&& !string.IsNullOrEmpty(selectedEditionNumber) && !string.IsNullOrEmpty(selectedLapNumber);
				}
			}
		}

		//-------------------------
		public static bool hasBookmark
		{
			get
			{
				return PlayerPrefs.GetString(KEY_PREFIX + nameof(Bookmark.selectedUnitName)) != "";
			}
		}
		//-------------------------
		public static void SaveBookmark(Bookmark bookmark)
		{
			foreach (FieldInfo field in typeof(Bookmark).GetFields())
			{
				PlayerPrefs.SetString(KEY_PREFIX + field.Name, (string)field.GetValue(bookmark) ?? "");
			}
		}
		//-------------------------
		public static void SaveBookmark(ZalnonexLms zalnonexLms, Bookmark bookmark)
		{
			zalnonexLms.SaveBookmark(bookmark, Location.moduleName, () => { }, (ZalnonexLmsError error) => { });
		}
		//-------------------------
		public static Bookmark LoadBookmark()
		{
			if (!hasBookmark)
			{
				return null;
			}
			Bookmark bookmark = new Bookmark();
			foreach (FieldInfo field in typeof(Bookmark).GetFields())
			{
				field.SetValue(bookmark, PlayerPrefs.GetString(KEY_PREFIX + field.Name));
			}
			return bookmark;
		}
		//-------------------------
		public static void ClearBookmark()
		{
			foreach (FieldInfo field in typeof(Bookmark).GetFields())
			{
				PlayerPrefs.DeleteKey(KEY_PREFIX + field.Name);
			}
		}
		//-------------------------
		/// <summary>
		/// Asks whether to continue where the student left off.
		/// </summary>
		public static OkCancelWindow ShowContinueConfirmationWindow(GameObject parent, XmlNode theme, Action<OkCancelWindow> onOk, Action<OkCancelWindow> onCancel)
		{
			return parent.ShowOkCancelWindow(theme, theme.GetString(CONTINUE_TITLE_XPATH), theme.GetString(CONTINUE_MESSAGE_XPATH), onOk, onCancel);
		}
		//-------------------------
		/// <summary>
		/// Asks whether to continue at the bookmark, naming its place.
		/// </summary>
		public static OkCancelWindow ShowContinueConfirmationWindow(GameObject parent, XmlNode theme, Bookmark bookmark, Action<OkCancelWindow> onOk, Action<OkCancelWindow> onCancel)
		{
			string location = string.Format(theme.GetString(CONTINUE_LOCATION_XPATH), bookmark.selectedUnitName.ToUpper(), bookmark.jumpSoaNumber, bookmark.jumpPageNumber);
			return parent.ShowOkCancelWindow(theme, theme.GetString(CONTINUE_TITLE_XPATH), theme.GetString(CONTINUE_MESSAGE_XPATH) + "\n" + location, onOk, onCancel);
		}
		//-------------------------
		/// <summary>
		/// The bookmark a restart of the app opens: the course and content it left (no module title: it left for the quiz).
		/// </summary>
		public static Bookmark MakeRelaunchBookmark(string courseId, string contentId, string moduleTitle)
		{
			return new Bookmark
			{
				courseId = courseId,
				contentId = contentId,
				moduleTitle = moduleTitle,
			};
		}
	}
}

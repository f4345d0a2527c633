using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace Zalnonex.Platform.Utilities
{
	/// <summary>
	/// Utility and helper methods for print operations
	/// </summary>
	public static class PrintUtilities
	{
		static PrintUtilities()
		{

		}

		/// <summary>
		/// Prints a screenshot of a monobehaviour
		/// </summary>
		/// <param name="monoBehaviour">The monobehaviour to screenshot and print</param>
		public static void Print(MonoBehaviour monoBehaviour)
		{
			// Print has encoded and written the PNG before Destroy runs, so the texture is no
			// longer needed.
			void OnComplete(Texture2D texture)
			{
				Print(texture);
				Object.Destroy(texture);
			}
			ScreenshotUtilities.CaptureScreenshot(monoBehaviour.gameObject, OnComplete);
		}

		/// <summary>
		/// Prints a screenshot of a texture
		/// </summary>
		/// <param name="texture">The texture to print</param>
		public static void Print(Texture2D texture)
		{
			string folderPath = Application.persistentDataPath;
			string resFileName = "printing_screenshot.png";
			string picName = Path.Combine(folderPath, resFileName);
			// Every call overwrites the same file name in persistentDataPath.
			byte[] bytes = texture.EncodeToPNG();
			Directory.CreateDirectory(Path.GetDirectoryName(picName));
			File.WriteAllBytes(picName, bytes);

			// open mspiant, allow user to print from Paint.
			Process p = new Process
			{
				StartInfo =
				{
					FileName = "mspaint.exe",
					WorkingDirectory = folderPath,
					Arguments = "/pt " + resFileName
				}
			};
			// mspaint's /pt prints the file. The file name is relative, so WorkingDirectory must
			// be the folder it was written to.
			p.Start();
		}
	}
}

using System;
using System.Xml;

using UnityEngine;

using Zalnonex.Platform.FileLoaders;

namespace Zalnonex.Platform
{
	/// <summary>
	/// Loads an XML file (by name from the course's xmls folder, or by path) and provides its document element.
	/// </summary>
	public class XmlFile
	{
		#region Data

		/// <summary>
		/// Starts every error message, so that errors nobody handles can be recognised in the log.
		/// </summary>
		public const string XML_ERROR_MESSAGE_HEADER = "XML file error";

		// Coroutine target used to run the loading process.
		private readonly MonoBehaviour _coroutineTarget;

		// Path of the file being loaded.
		private string _path;

		// The document element of the file loaded.
		private XmlNode _xml;

		// Error message corresponding to a load error.
		private string _errorMessage;

		private event Action<XmlFile> _onComplete;
		private event Action<XmlFile> _onError;

		#endregion

		#region Properties

		/// <summary>
		/// On load complete event.
		/// </summary>
		public event Action<XmlFile> OnComplete
		{
			add
			{
				_onComplete += value;
			}
			remove
			{
				_onComplete -= value;
			}
		}

		/// <summary>
		/// On load error event.
		/// </summary>
		public event Action<XmlFile> OnError
		{
			add
			{
				_onError += value;
			}
			remove
			{
				_onError -= value;
			}
		}

		/// <summary>
		/// The document element of the file loaded.
		/// </summary>
		public XmlNode xml
		{
			get
			{
				return _xml;
			}
		}

		/// <summary>
		/// Error message corresponding to a load error.
		/// </summary>
		public string errorMessage
		{
			get
			{
				return _errorMessage;
			}
		}

		#endregion

		#region Functions (Constructor)

		public XmlFile(MonoBehaviour coroutineTarget)
		{
			_coroutineTarget = coroutineTarget;
		}

		#endregion

		#region Functions (Public)

		/// <summary>
		/// Loads a file by name from the course's xmls folder.
		/// </summary>
		/// <param name="name">File name.</param>
		public void Load(string name)
		{
			LoadPath(Location.xmlsPath + name);
		}

		/// <summary>
		/// Loads a file by path or url.
		/// </summary>
		/// <param name="path">Path or url of the file.</param>
		public void LoadPath(string path)
		{
			_path = path;
			_xml = null;
			_errorMessage = null;
			TextFileLoader textFileLoader = new TextFileLoader(_coroutineTarget);
			textFileLoader.OnFileLoadComplete += OnTextFileLoadComplete;
			textFileLoader.Load(path);
		}

		#endregion

		#region Functions (Private)

		private void OnTextFileLoadComplete(TextFileLoader target)
		{
			target.Dispose();
			if (target.error)
			{
				HandleError(target.errorMessage);
				return;
			}
			try
			{
				XmlDocument document = new XmlDocument();
				document.LoadXml(target.content.TrimStart('\uFEFF'));
				_xml = document.DocumentElement;
			}
			catch (XmlException exception)
			{
				HandleError(_path + "\n\n" + exception.Message);
				return;
			}
			if (_onComplete != null)
			{
				_onComplete(this);
			}
		}

		private void HandleError(string message)
		{
			_errorMessage = XML_ERROR_MESSAGE_HEADER + "\n\n" + message;
			if (_onError != null)
			{
				_onError(this);
			}
			else
			{
				// Nobody handles it: the logged exception is reported by Main's log hook.
				throw new Exception(_errorMessage);
			}
		}

		#endregion
	}
}

/*
 * Loads an XML file asynchronously and reports the outcome through OnComplete or OnError, passing
 * this object to listeners. Load resets state, records the path and file name, and starts an
 * XmlFile with the stored MonoBehaviour; the XmlFile callback unsubscribes both handlers before
 * OnLoadComplete stores the node and raises one event.
 */
using System;
using System.IO;
using System.Xml;
using UnityEngine;

namespace Zalnonex.Platform {
	public abstract class Content {
		private MonoBehaviour _coroutineTarget;
		private event Action<Content> _onComplete;
		private event Action<Content> _onError;
		private string _errorMessage;
		/// <summary>
		/// The public add and remove forward to private events, so outside code can subscribe while
		/// only this class raises them.
		/// </summary>
		public event Action<Content> OnComplete {
			add {
				_onComplete += value;
			}
			remove {
				_onComplete -= value;
			}
		}
		public event Action<Content> OnError {
			add {
				_onError += value;
			}
			remove {
				_onError -= value;
			}
		}
		private XmlNode _xml;
		private string _xmlFilePath;
		private string _xmlFileName;

		/// <summary>
		/// Leaves the coroutine target null; because Clear is virtual, any override runs here
		/// before the derived constructor body.
		/// </summary>
		protected Content() {
			Clear();
		}
		public Content(MonoBehaviour coroutineTarget) {
			Clear();
			_coroutineTarget = coroutineTarget;
		}
		public void Load(string xmlFilePath) {
			Clear();
			_xmlFilePath = xmlFilePath;
			_xmlFileName = Path.GetFileName(_xmlFilePath);
			XmlFile xmlFile = new XmlFile(_coroutineTarget);
			xmlFile.OnComplete += OnXmlFileComplete;
			xmlFile.OnError += OnXmlFileError;
			xmlFile.Load(xmlFilePath);
		}
		/// <summary>
		/// Appends to an existing message on a new line, so "a" then "b" gives "a\nb".
		/// </summary>
		private void SetErrorMessage(string errorMessage) {
			if (_errorMessage != null && _errorMessage != "") {
				_errorMessage += "\n" + errorMessage;
			} else {
				_errorMessage = errorMessage;
			}
		}
		protected virtual void Clear() {
			ClearErrorMessage();
			_xml = null;
			_xmlFilePath = null;
			_xmlFileName = null;
		}
		protected void ClearErrorMessage() {
			_errorMessage = null;
		}
		public string errorMessage {
			get {
				return _errorMessage;
			}
		}
		public XmlNode xml {
			get {
				return _xml;
			}
		}
		public string xmlFilePath {
			get {
				return _xmlFilePath;
			}
		}
		public string xmlFileName {
			get {
				return _xmlFileName;
			}
		}
		private void OnXmlFileComplete(XmlFile target) {
			target.OnComplete -= OnXmlFileComplete;
			target.OnError -= OnXmlFileError;
			OnLoadComplete(target.xml);
		}
		private void OnXmlFileError(XmlFile target) {
			target.OnComplete -= OnXmlFileComplete;
			target.OnError -= OnXmlFileError;
			SetErrorMessage(target.errorMessage);
			OnLoadComplete(null);
		}
		/// <summary>
		/// A null node, from an error or from a completed load with null xml, raises OnError;
		/// OnComplete fires only for non-null xml.
		/// </summary>
		private void OnLoadComplete(XmlNode xml) {
			_xml = xml;
			if (_xml != null) {
				if (_onComplete != null) {
					_onComplete(this);
				}
			} else {
				if (_onError != null) {
					_onError(this);
				}
			}
		}
	}
}

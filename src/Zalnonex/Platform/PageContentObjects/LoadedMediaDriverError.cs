/*
 * Shows an error in place of loaded media, built from a settable file name and message, then at
 * once signals that it is ready to display and that its trap is released.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.PageContentObjects
{
	public class LoadedMediaDriverError : LoadedMediaDriver
	{
		public string fileName
		{
			set { _fileName = value; }
		}
		private string _fileName = "";
		
		public string message
		{
			set { _message = value; }
		}
		private string _message = "";
		
		protected override void VerifyDependencies()
		{
			base.VerifyDependencies();
			// Both setters accept any value, null included, so these checks cover values assigned
			// after construction.
			Contract.Requires( _fileName != null, "_fileName is not null" );
			Contract.Requires( _message != null, "_message is not null" );
		}
		
		protected override void Start()
		{
			base.Start();
			
			MakeError( "Error Loading File: \n\"" + _fileName + "\"\n" + _message );
			
			DispatchReadyToDisplay();
			DispatchTrapReleased();
		}
	}
}

/*
 * Keeps TextMeshPro's scale-static flag on so that scale is not rechecked every frame, while still
 * picking up scale changes. The flag is off in Awake and turned on at the first Update. Whenever
 * the lossy scale later differs from the recorded one, the flag is off for one second so TMP
 * recomputes, then it is turned back on.
 */
using UnityEngine;
using System.Collections;
using TMPro;

namespace Zalnonex.Platform.TextField
{
	[RequireComponent(typeof(TextMeshProUGUI))]
	public class TextFieldScaleStaticSetter : MonoBehaviour
	{
		bool _firstPass = true;
		TextMeshProUGUI _textMeshProUGuiComponent;
		Vector3 _lossyScale;
		Coroutine _restoreScaleStaticCoroutine;

		void Awake ()
		{
			_textMeshProUGuiComponent = gameObject.GetComponent<TextMeshProUGUI>();
			_textMeshProUGuiComponent.isTextObjectScaleStatic = false;
			_lossyScale = _textMeshProUGuiComponent.gameObject.transform.lossyScale;
		}

		void Update ()
		{
			// The first frame runs with the flag off, so the text is laid out at its starting
			// scale before the flag is set.
			if (_firstPass)
			{
				_firstPass = false;
				_textMeshProUGuiComponent.isTextObjectScaleStatic = true;
				return;
			}

			// Only one restore can be pending. While the flag is off the check is skipped, and
			// later changes are caught by comparing against the newly recorded scale.
			if (_restoreScaleStaticCoroutine == null && (_lossyScale != _textMeshProUGuiComponent.gameObject.transform.lossyScale && _textMeshProUGuiComponent.isTextObjectScaleStatic))
			{
				_lossyScale = _textMeshProUGuiComponent.gameObject.transform.lossyScale;
				_textMeshProUGuiComponent.isTextObjectScaleStatic = false;
				_restoreScaleStaticCoroutine = StartCoroutine(RestoreScaleStaticCoroutine());
			}
		}

		IEnumerator RestoreScaleStaticCoroutine ()
		{
			yield return new WaitForSeconds(1);
			_textMeshProUGuiComponent.isTextObjectScaleStatic = true;
			_restoreScaleStaticCoroutine = null;
		}

	}
}

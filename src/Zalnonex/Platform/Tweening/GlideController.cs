using UnityEngine;

namespace Zalnonex.Platform.Tweening
{
	/// <summary>
	/// Moves its GameObject's local position towards a destination at a steady speed (units a second) every frame while enabled.
	/// </summary>
	public class GlideController : MonoBehaviour
	{
		private float _speed = 1000f;
		private Vector3 _localDestination;

		public float speed
		{
			get { return _speed; }
			set { _speed = value; }
		}

		public Vector3 localDestination
		{
			get { return _localDestination; }
		}

		private void Awake()
		{
			_localDestination = transform.localPosition;
		}

		private void Update()
		{
			Vector3 remaining = _localDestination - transform.localPosition;
			float step = _speed * Time.deltaTime;
			transform.localPosition = remaining.magnitude <= step ? _localDestination : transform.localPosition + remaining * (step / remaining.magnitude);
		}

		/// <summary>
		/// Glides to the position.
		/// </summary>
		public void SetLocalDestination(Vector3 localPosition)
		{
			_localDestination = localPosition;
		}

		public void SetDestinationX(float x)
		{
			_localDestination.x = x;
		}

		public void SetDestinationY(float y)
		{
			_localDestination.y = y;
		}

		/// <summary>
		/// Moves to the position at once.
		/// </summary>
		public void SetLocalPosition(Vector3 localPosition)
		{
			_localDestination = localPosition;
			transform.localPosition = localPosition;
		}
	}
}

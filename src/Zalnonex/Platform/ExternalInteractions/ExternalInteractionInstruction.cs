using UnityEngine;

namespace Zalnonex.Platform.ExternalInteractions
{
	/// <summary>
	/// Instructions to overlay on the viewer and to draw an indictor to. Instructions take this form for ease of implementation.
	/// </summary>
	public class ExternalInteractionInstruction
	{
		/// <summary>
		/// Required enumeration to down select the the indicator draw direction.
		/// </summary>
		public enum Direction
		{
			/// <summary>
			/// None has value 0, so it is the default for an unset Direction.
			/// </summary>
			None,
			Northwest,
			North,
			Northeast,
			East,
			Southeast,
			South,
			Southwest,
			West
		}

		private string _text;
		private Direction _direction;
		/// <summary>
		/// Screen space as returned by Camera.WorldToScreenPoint: x and y in pixels from the
		/// bottom-left, z the distance from the camera.
		/// </summary>
		private Vector3 _screenPosition;

		/// <summary>
		/// The text to display.
		/// </summary>
		public string text => _text;

		/// <summary>
		/// The direction to draw and indicator.
		/// </summary>
		public Direction direction => _direction;

		/// <summary>
		/// The on screen position for the origin of the indicator.
		/// </summary>
		public Vector3 screenPosition => _screenPosition;

		/// <summary>
		/// Prevents use of default constructor.
		/// </summary>
		private ExternalInteractionInstruction() { }

		/// <summary>
		/// Initializes an instance with values.
		/// </summary>
		/// <param name="text">Text to display.</param>
		/// <param name="direction">Direction to draw an indicator.</param>
		/// <param name="screenPosition">The origin of the indicator.</param>
		public ExternalInteractionInstruction(string text, Direction direction, Vector3 screenPosition)
		{
			_text = text;
			_direction = direction;
			_screenPosition = screenPosition;
		}
	}
}

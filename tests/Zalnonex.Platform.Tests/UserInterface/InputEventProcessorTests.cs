// Pointer input delivered at a screen point reaches the Clickable and Draggable of the topmost object under it
// (an object hidden by a CanvasGroup takes nothing), and keys reach Keyable through OnGUI.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Zalnonex.Platform.UserInterface.InputEventProcessors;

namespace Zalnonex.Platform.Tests.UserInterface
{
	/// <summary>
	/// Builds an EventSystem and an overlay canvas with a GraphicRaycaster. Pointer input only
	/// reaches the squares through that raycaster.
	/// </summary>
	public class InputEventProcessorTests
	{
		readonly GameObject _canvas;

		public InputEventProcessorTests()
		{
			Host.Reset();
			var eventSystem = new GameObject("EventSystem");
			eventSystem.AddComponent<EventSystem>();
			eventSystem.AddComponent<StandaloneInputModule>();
			_canvas = new GameObject("Canvas");
			// On a ScreenSpaceOverlay canvas with no scaler, canvas units are screen pixels, so
			// the squares' positions are also their screen coordinates.
			_canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
			_canvas.AddComponent<GraphicRaycaster>();
		}

		// A 200 x 200 square centred at (400, 300) on the screen.
		GameObject MakeSquare(string name)
		{
			var square = new GameObject(name);
			square.transform.SetParent(_canvas.transform, false);
			var rectTransform = square.AddComponent<RectTransform>();
			// Anchors at the bottom-left corner and the default centre pivot put the square over x
			// 300–500 and y 200–400.
			rectTransform.anchorMin = rectTransform.anchorMax = Vector2.zero;
			rectTransform.sizeDelta = new Vector2(200f, 200f);
			rectTransform.anchoredPosition = new Vector2(400f, 300f);
			// The RawImage is the Graphic the raycaster hits. A square without it would let clicks
			// pass straight through.
			square.AddComponent<RawImage>();
			return square;
		}

		static void Hide(GameObject target)
		{
			CanvasGroup canvasGroup = target.AddComponent<CanvasGroup>();
			canvasGroup.alpha = 0f;
			// Setting alpha to 0 only hides the square. Turning off blocksRaycasts is what lets
			// the pointer reach the square behind it.
			canvasGroup.blocksRaycasts = false;
		}

		[Fact]
		public void ClickReachesTheTopmostClickableAndNotOneHiddenByACanvasGroup()
		{
			int backClicks = 0, frontClicks = 0;
			MakeSquare("back").AddComponent<Clickable>().OnLeftClick += target => backClicks++;
			// Made after "back", so it is the later sibling, drawn on top and hit first.
			GameObject front = MakeSquare("front");
			front.AddComponent<Clickable>().OnLeftClick += target => frontClicks++;
			// One frame before the first input, so the added components have started.
			Host.Frame();

			Host.Click(new Vector2(400f, 300f));
			Host.RunFrames(3);
			Assert.Equal((0, 1), (backClicks, frontClicks));

			Hide(front);
			Host.Click(new Vector2(400f, 300f));
			Host.RunFrames(3);
			Assert.Equal((1, 1), (backClicks, frontClicks));

			// (700, 700) is outside both squares, so neither counter changes.
			Host.Click(new Vector2(700f, 700f));
			Host.RunFrames(3);
			Assert.Equal((1, 1), (backClicks, frontClicks));
		}

		[Fact]
		public void DragMovesTheTopmostDraggableAndNotOneHiddenByACanvasGroup()
		{
			GameObject back = MakeSquare("back");
			back.AddComponent<Draggable>();
			GameObject front = MakeSquare("front");
			Draggable frontDraggable = front.AddComponent<Draggable>();
			int begun = 0, ended = 0;
			frontDraggable.OnDraggableBeginDrag += target => begun++;
			frontDraggable.OnDraggableEndDrag += target => ended++;
			Host.Frame();

			// A drag of (+100, +50) moves only the front square, from centre (400, 300) to (500,
			// 350), with one begin and one end.
			Host.Drag(new Vector2(400f, 300f), new Vector2(500f, 350f));
			Host.RunFrames(10);
			Assert.Equal(new Vector3(500f, 350f, 0f), front.transform.position);
			Assert.Equal(new Vector3(400f, 300f, 0f), back.transform.position);
			Assert.Equal((1, 1), (begun, ended));

			Hide(front);
			// (580, 430) is inside the hidden front square (400–600, 250–450) but outside back
			// (300–500, 200–400), so nothing moves.
			Host.Drag(new Vector2(580f, 430f), new Vector2(620f, 480f));
			Host.RunFrames(10);
			Assert.Equal(new Vector3(500f, 350f, 0f), front.transform.position);
			Assert.Equal(new Vector3(400f, 300f, 0f), back.transform.position);

			// (450, 320) is inside back only. The drag of (−100, −100) moves its centre to (300,
			// 200).
			Host.Drag(new Vector2(450f, 320f), new Vector2(350f, 220f));
			Host.RunFrames(10);
			Assert.Equal(new Vector3(300f, 200f, 0f), back.transform.position);
			Assert.Equal(new Vector3(500f, 350f, 0f), front.transform.position);
		}

		[Fact]
		public void KeyReachesKeyableThroughOnGui()
		{
			var keys = new System.Collections.Generic.List<KeyCode>();
			int enters = 0;
			Keyable keyable = MakeSquare("keys").AddComponent<Keyable>();
			keyable.OnKeyDown += target => keys.Add(target.currentEvent.keyCode);
			keyable.OnEnterKeyDown += target => enters++;
			Host.Frame();

			Host.Key(KeyCode.A);
			Host.Key(KeyCode.Return);
			Host.RunFrames(3);
			// Both keys reach OnKeyDown in order, and only Return also raises OnEnterKeyDown.
			Assert.Equal(new[] { KeyCode.A, KeyCode.Return }, keys);
			Assert.Equal(1, enters);
		}
	}
}

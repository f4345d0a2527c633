// The Unity stand-in's life cycle as the program relies on it: callers inject properties between
// AddComponent (Awake) and Start, destroyed objects compare equal to null, coroutines wait for frames and
// seconds, interaction buttons reach Main through SendMessageUpwards, and layout rests on RectTransform geometry.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Zalnonex.Platform.Tests.UnityStandIn
{
	public class LifeCycleTests
	{
		class Probe : MonoBehaviour
		{
			public readonly List<string> log = new List<string>();
			public int setting;
			void Awake() => log.Add("Awake");
			void OnEnable() => log.Add("OnEnable");
			void Start() => log.Add("Start " + setting);
			void Update() => log.Add("Update");
			void OnDisable() => log.Add("OnDisable");
			void OnDestroy() => log.Add("OnDestroy");
			public IEnumerator Waiter()
			{
				log.Add("a");
				yield return null;
				log.Add("b");
				yield return new WaitForSeconds(0.5f);
				log.Add("c");
			}
		}

		class Receiver : MonoBehaviour
		{
			public string received;
			void InteractionButton(string message) => received = message;
		}

		class SizeWatcher : MonoBehaviour
		{
			public int changes;
			void OnRectTransformDimensionsChange() => changes++;
		}

		public LifeCycleTests() => Host.Reset();

		[Fact]
		public void AwakeRunsAtOnceAndStartSeesPropertiesSetAfterAddComponent()
		{
			Probe probe = new GameObject("probe").AddComponent<Probe>();
			Assert.Equal(new[] { "Awake", "OnEnable" }, probe.log);
			probe.setting = 7;
			Host.Frame();
			Assert.Equal("Start 7", probe.log[2]);
		}

		[Fact]
		public void StartRunsBeforeTheFirstUpdate()
		{
			Probe probe = new GameObject("probe").AddComponent<Probe>();
			Host.RunFrames(2);
			Assert.Equal(new[] { "Awake", "OnEnable", "Start 0", "Update", "Update" }, probe.log);
		}

		[Fact]
		public void DestroyedObjectEqualsNullAtTheEndOfTheFrameAfterOnDestroy()
		{
			var go = new GameObject("doomed");
			Probe probe = go.AddComponent<Probe>();
			Object.Destroy(go);
			Assert.True(go != null);
			Host.Frame();
			Assert.True(go == null);
			Assert.False(probe);
			Assert.True((Object)probe == null);
			Assert.Equal(new[] { "OnDisable", "OnDestroy" }, probe.log.GetRange(probe.log.Count - 2, 2));
		}

		[Fact]
		public void CoroutineWaitsForAFrameThenForSeconds()
		{
			Probe probe = new GameObject("probe").AddComponent<Probe>();
			probe.StartCoroutine(probe.Waiter());
			Assert.Contains("a", probe.log);
			Host.Frame(0.1f);
			Assert.Contains("b", probe.log);
			Host.RunFrames(4, 0.1f);
			Assert.DoesNotContain("c", probe.log);
			Host.Frame(0.1f);
			Assert.Contains("c", probe.log);
		}

		[Fact]
		public void SendMessageUpwardsReachesAPrivateMethodOnAnAncestor()
		{
			Receiver main = new GameObject("main").AddComponent<Receiver>();
			var button = new GameObject("button");
			button.transform.SetParent(new GameObject("panel").transform, false);
			button.transform.parent.SetParent(main.transform, false);
			button.AddComponent<Probe>().SendMessageUpwards("InteractionButton", "hide", SendMessageOptions.DontRequireReceiver);
			Assert.Equal("hide", main.received);
		}

		[Fact]
		public void RectAndWorldCornersFollowAnchorsPivotAndSizeDelta()
		{
			RectTransform parent = new GameObject("parent").AddComponent<RectTransform>();
			parent.sizeDelta = new Vector2(400, 300);
			parent.position = new Vector3(200, 150, 0);
			RectTransform child = new GameObject("child").AddComponent<RectTransform>();
			child.SetParent(parent, false);
			child.anchorMin = new Vector2(0, 0);
			child.anchorMax = new Vector2(1, 0);
			child.pivot = new Vector2(0, 0);
			child.sizeDelta = new Vector2(-20, 50);
			child.anchoredPosition = new Vector2(10, 5);
			Assert.Equal(new Rect(0, 0, 380, 50), child.rect);
			var corners = new Vector3[4];
			child.GetWorldCorners(corners);
			Assert.Equal(new[] { new Vector3(10, 5, 0), new Vector3(10, 55, 0), new Vector3(390, 55, 0), new Vector3(390, 5, 0) }, corners);
		}

		[Fact]
		public void StretchedChildIsToldWhenItsParentResizes()
		{
			RectTransform parent = new GameObject("parent").AddComponent<RectTransform>();
			RectTransform child = new GameObject("child", typeof(RectTransform)).GetComponent<RectTransform>();
			child.SetParent(parent, false);
			child.anchorMin = new Vector2(0, 0);
			child.anchorMax = new Vector2(1, 1);
			child.sizeDelta = new Vector2(0, 0);
			SizeWatcher watcher = child.gameObject.AddComponent<SizeWatcher>();
			parent.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 640);
			Assert.Equal(1, watcher.changes);
			Assert.Equal(640, child.rect.width);
		}
	}
}

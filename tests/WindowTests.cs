/*
 * In-process window tests that work the shared canvas through Scene: clicks and synthetic drags on
 * the guide's pages, the pop window's buttons and reused item views, a star's rotation curve on a
 * main window prefab, and escape on stacked stage windows. Windows are reached through static
 * instances on one canvas that Scene builds once, so most tests close what they opened.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class WindowTests
{
	/// <summary>
	/// xUnit makes a new instance for each test, so this runs before every test; the player loop is
	/// installed each time, but the canvas is built only once.
	/// </summary>
	public WindowTests() => Scene.Start();

	/// <summary>
	/// Sends begin, drag and end with the same horizontal delta to the mask's trigger, then runs a
	/// second of frames so any page slide settles before the asserts.
	/// </summary>
	static void Drag(float dx)
	{
		var mask = Scene.Find("GuideWindow/Mask").GetComponent<EventTrigger>();
		var drag = new PointerEventData { delta = new Vector2(dx, 0) };
		mask.OnBeginDrag(drag);
		mask.OnDrag(drag);
		mask.OnEndDrag(drag);
		Scene.Frames(1);
	}

	[Fact]
	public void GuideTurnsPagesAndLeavesOnlyAfterTheLastOne()
	{
		GuideWindow.sington.Show();
		Assert.Equal("1/3", Scene.Text("GuideWindow/Page"));
		Assert.False(Scene.Shown("GuideWindow/Prev"));
		// Home leaves the guide open on any page but the last.
		Scene.Click("GuideWindow/Home");
		Assert.True(GuideWindow.sington.shown);

		Scene.Click("GuideWindow/Next");
		Assert.Equal("2/3", Scene.Text("GuideWindow/Page"));
		Scene.Click("GuideWindow/Prev");
		Assert.Equal("1/3", Scene.Text("GuideWindow/Page"));

		// A 60-unit left drag keeps page 1, while 150 turns to page 2 with the content at x =
		// -800.
		Drag(-60);
		Assert.Equal("1/3", Scene.Text("GuideWindow/Page"));
		Drag(-150);
		Assert.Equal("2/3", Scene.Text("GuideWindow/Page"));
		Assert.Equal(-800, Scene.Find("GuideWindow/Mask/Content").localPosition.x);
		Scene.Click("GuideWindow/Home");
		Assert.True(GuideWindow.sington.shown);

		Scene.Click("GuideWindow/Next");
		Assert.Equal("3/3", Scene.Text("GuideWindow/Page"));
		Assert.False(Scene.Shown("GuideWindow/Next"));
		Scene.Click("GuideWindow/Home");
		Assert.False(GuideWindow.sington.shown);
	}

	[Fact]
	public void PopWindowButtonsRunTheirActionAndClose()
	{
		string ran = null;
		// Clicking Item[2], the third shown view, runs the action pushed with "丙" and closes the
		// window.
		PopWindow.Adapt("问题").Push("甲", () => ran = "甲").Push("乙").Push("丙", () => ran = "丙").Confirm();
		Assert.Equal("问题", Scene.Text("PopWindow/Panel/Text"));
		Assert.Equal("乙", Scene.Text("PopWindow/Button/Item[1]/Text"));
		Scene.Click("PopWindow/Button/Item[2]");
		Assert.Equal("丙", ran);
		Assert.False(Scene.Shown("PopWindow"));

		// A button pushed without an action closes the window and runs nothing, so ran keeps "丙".
		PopWindow.Adapt("再问").Push("好").Confirm();
		Scene.Click("PopWindow/Button/Item[0]");
		Assert.Equal("丙", ran);
		Assert.False(Scene.Shown("PopWindow"));
	}

	[Fact]
	public void ViewListReusesItsViewsAndHidesTheRest()
	{
		PopWindow.Adapt("多").Push("1").Push("2").Push("3").Push("4").Push("5").Confirm();
		var items = Scene.Find("PopWindow/Button").Cast<Transform>().Where(_item => _item.gameObject.activeSelf).ToList();
		PopWindow.Cancel();
		PopWindow.Adapt("少").Push("6").Confirm();
		// After five shown views, a one-item window has exactly one more Item child than that
		// count, its first old view is reused, and only one stays shown.
		var now = Scene.Find("PopWindow/Button").Cast<Transform>().Where(_item => _item.name == "Item").ToList();
		Assert.Equal(items.Count + 1, now.Count);
		Assert.Same(items[0], now.First(_item => _item.gameObject.activeSelf));
		Assert.Equal(1, now.Count(_item => _item.gameObject.activeSelf));
		Assert.Equal("6", Scene.Text("PopWindow/Button/Item[0]/Text"));
		PopWindow.Cancel();
	}

	[Fact]
	public void AStarTurnsByItsRotationCurve()
	{
		var window = Object.Instantiate(Resources.Load<GameObject>("Prefab/MainWindow"));
		window.SetActive(true);
		var star = window.transform.Find("Stars").Find("Item");
		star.gameObject.SetActive(true);
		star.GetComponent<StarSwitch>().SetState(true);
		// One 0.25 s frame must bring the star to 180 degrees about z.
		PlayerLoop.RunFrame(0.25f);
		Assert.Equal(Quaternion.Euler(0, 0, 180), star.localRotation);
		Object.Destroy(window);
	}

	[Fact]
	public void StageWindowsStackAndEscapeReachesOnlyTheTop()
	{
		GuideWindow.sington.Show();
		// Showing a second stage window hides the first; escape closes only the top one and shows
		// the guide again.
		RankWindow.sington.Show();
		Assert.False(GuideWindow.sington.shown);
		BaseWindow.EscapeTopWindow();
		Assert.False(RankWindow.sington.shown);
		Assert.True(GuideWindow.sington.shown);

		PopWindow.Adapt("上面").Push("好").Confirm();
		BaseWindow.EscapeTopWindow();
		Assert.False(Scene.Shown("PopWindow"));
		Assert.True(GuideWindow.sington.shown);
		GuideWindow.sington.Hide();
	}
}

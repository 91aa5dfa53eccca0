using System;
using StandIn;
using UnityEngine;
using Xunit;

// What the tools read under the pointer, through Control, with the world camera CameraControl.Create
// builds placed where CameraControl.Init puts it (tilted and turned 45 degrees, 100 back from the pan
// point, field of view 12). Backbone is there only to be found, so it is disabled and never starts;
// everything made here is dropped afterwards, so later tests find their own Backbone.
[Collection("Engine")]
public class ScenePointerTests : IDisposable {
	public void Dispose() {
		Player.Reset();
	}

	static Camera SetUp() {
		// The menu's model thread is stopped first: left running, it would make a Backbone of its own.
		GameFixture.Wipe();
		Backbone backbone = new GameObject("Backbone").AddComponent<Backbone>();
		backbone.enabled = false;
		UIKit.uiCanvas = new GameObject("UICanvas").AddComponent<Canvas>();
		backbone.worldCamera = CameraControl.Create();
		backbone.worldCamera.enabled = false;
		backbone.worldCamera.transform.position = new Vector3(-14, 0, 0);
		Camera camera = backbone.worldCamera.cameraInstance;
		camera.transform.localRotation = Quaternion.Euler(45, 45, 0);
		camera.transform.localPosition = camera.transform.localRotation * new Vector3(0, 0, -CameraControl.CameraDepth);
		camera.fieldOfView = 12;
		return camera;
	}

	static Vector2 PixelOf(Camera camera, Vector3 world) {
		Vector3 viewport = camera.WorldToViewportPoint(world);
		return new Vector2(viewport.x * Screen.width, viewport.y * Screen.height);
	}

	[Fact]
	public void PointerGivesTheGridCellUnderIt() {
		Camera camera = SetUp();
		Control control = Backbone.instance.worldCamera.gameObject.AddComponent<Control>();

		Assert.Equal(new Coord(-14, 0), new Coord(control.CalculateWorldPosition(new Vector2(960, 540))));
		Assert.Equal(new Coord(-11, 2), new Coord(control.CalculateWorldPosition(PixelOf(camera, new Vector3(-11.3f, 0, 2.4f)))));
		// On a raised plane (the wall tool's top of wall) the same pixel meets another cell.
		Vector2 pixel = PixelOf(camera, new Vector3(-8, 1, -3));
		Assert.Equal(new Coord(-8, -3), new Coord(control.CalculateWorldPosition(pixel, worldYLevel: 1f)));
		Assert.NotEqual(new Coord(-8, -3), new Coord(control.CalculateWorldPosition(pixel)));
	}

	[Fact]
	public void PointerPicksTheVisualObjectUnderIt() {
		Camera camera = SetUp();
		VisualObject vo = new GameObject("vo").AddComponent<VisualObject>();
		vo.transform.position = new Vector3(-12, 0, 1);
		vo.transform.eulerAngles = new Vector3(0, 90, 0);
		vo.boxCollider.center = new Vector3(0, 0.5f, 0);
		vo.boxCollider.size = new Vector3(2, 1, 0.5f);
		// The collider finds its object at its Start.
		Player.Step();
		Control control = Backbone.instance.worldCamera.gameObject.AddComponent<Control>();

		Assert.Same(vo, control.RayCastForVisualObject(PixelOf(camera, new Vector3(-12, 0.5f, 1.8f))));
		// Inside the box unturned, outside it turned.
		Assert.Null(control.RayCastForVisualObject(PixelOf(camera, new Vector3(-11.3f, 0.5f, 1))));
		vo.boxCollider.enabled = false;
		Assert.Null(control.RayCastForVisualObject(PixelOf(camera, new Vector3(-12, 0.5f, 1.8f))));
	}
}

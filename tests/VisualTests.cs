using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests
{
	// J31: the lock-on mark in flight mode (--flight), and the camera and scene effects of the team death match stage.
	public class VisualTests
	{
		static Play Enter(Play play)
		{
			play.Run("wait 3", "click btn_quickPlay", "click Team death match", "wait 12");
			return play;
		}

		static PawnHuman Local => (PawnHuman)GameManager.ins.localCtrl;

		// J31: the first bot joins the other team at its spawn root, straight ahead of the local pawn; the lock-on mark tracks its
		// mark, draws its circle and triangle 35 m before the camera, counts up and locks on; turned away, it lets go
		[Fact]
		public void LockOnMarkLocksAnEnemyMarkWithinItsAngle()
		{
			using (var play = Enter(new Play("--flight")))
			{
				Controllable Enemy() => GameManager.ins.GetCtrls().FirstOrDefault(c => c.faction != Local.faction);
				for (int i = 0; i < 40 && Enemy() == null; i++) play.Run("wait 0.5");
				Controllable enemy = Enemy();
				enemy.ai.enabled = false;   // the bot holds its spawn root
				Assert.Contains(enemy.uiMark, LockOnMark.uiMark_enemies);

				var lockOn = play.Find<LockOnMark>("LockOnMark");
				Transform root = GameObject.Find("root_lockOnMark").transform, cam = Local.control.curCam.cam.transform;
				string shown = play.Run("wait 1");
				Assert.Equal(LockOnMark.State.Activated, lockOn.state);
				Assert.Matches(@"txt_lockOnInfo \(text\): [1-3]\d%", shown);
				Assert.Equal(35f, Vector3.Distance(cam.position, root.position), 2);
				Assert.True(Vector3.Angle(root.position - cam.position, enemy.tr.position - cam.position) < 1f);
				var circle = root.Find("circle").GetComponent<LineRenderer>();
				var triangle = root.Find("triangle").GetComponent<LineRenderer>();
				Assert.Equal((42, 5), (circle.positionCount, triangle.positionCount));
				Assert.Equal(1.5f, circle.GetPosition(7).magnitude, 3);
				Assert.Equal(new Vector3(0f, 1f, 0f), triangle.GetPosition(0));

				Assert.Contains("txt_lockOnInfo (text): Locked On", play.Run("wait 3.5"));
				Assert.Equal(LockOnMark.State.LockedOn, lockOn.state);
				Assert.Same(enemy, LockOnMark.lockedOnActor);
				Assert.Equal((0.15f, 0.35f), (circle.startWidth, triangle.startWidth));

				play.Run("mouse 900 400", "mouse 900 400 down", "mouse 980 400", "mouse 980 400 up", "wait 0.5");
				Assert.True(enemy.uiMark.losAng > 15f);
				Assert.Equal(LockOnMark.State.Deactivated, lockOn.state);
				Assert.False(root.gameObject.activeSelf);
				Assert.Empty(StandIn.errors);
			}
		}

		// J31: sprinting widens the view and walking narrows it again; a hit shakes the camera, which settles; the scene camera culls
		// layers at its distances; the weather follows the camera, a parallax layer follows it at its own depth; the lamp flickers,
		// the neon sign pulses and the probe renders each second
		[Fact]
		public void CameraAndSceneEffectsRunInTheStage()
		{
			using (var play = Enter(new Play()))
			{
				Camera cam = Local.control.curCam.cam;
				play.Run("click tg_sprint", "wait 1.5");
				Assert.InRange(cam.fieldOfView, 53f, 55f);
				play.Run("click tg_sprint", "wait 1.5");
				Assert.InRange(cam.fieldOfView, 35f, 37f);

				Local.OnHit(new DmgInfo { dmg = 5f });
				play.Run("wait 0.15");
				Assert.True(cam.transform.localPosition.magnitude > 0.001f || Vector3.Angle(cam.transform.forward, cam.transform.parent.forward) > 0.1f);
				play.Run("wait 1");
				Assert.True(cam.transform.localPosition.magnitude < 0.001f && Vector3.Angle(cam.transform.forward, cam.transform.parent.forward) < 0.1f);

				float[] culls = ((Camera)typeof(SceneBase).GetField("sceneCam", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SceneBase.ins)).layerCullDistances;
				Assert.Equal((150f, 60f, 0f), (culls[Host.Prefabs.PawnLayer], culls[21], culls[0]));

				Transform weather = GameObject.Find("fx_weather").transform;
				Assert.Contains(Object.FindObjectsOfType<Camera>(), c => c.transform.position == weather.position && Vector3.Angle(weather.forward, new Vector3(c.transform.forward.x, 0f, c.transform.forward.z)) < 0.1f);

				var parallax = new GameObject("parallax");
				parallax.transform.position = new Vector3(0f, 0f, 50f);
				parallax.AddComponent<ParallaxObj>().ToggleOn(cam.transform);
				play.Run("wait 0.5");
				Assert.Equal(50f, parallax.transform.position.z);

				var lamp = GameObject.Find("lamp").GetComponent<Light>();
				Material neon = GameObject.Find("sign_neon").GetComponent<MeshRenderer>().sharedMaterial;
				var probe = GameObject.Find("reflectionProbe").GetComponent<ReflectionProbe>();
				int renders = probe.RenderProbe();
				var lights = new float[6];
				var pulse = new Color[6];
				for (int i = 0; i < 6; i++)
				{
					play.Run("wait 0.5");
					lights[i] = lamp.intensity;
					pulse[i] = neon.GetColor("_EmissionColor");
				}
				renders = probe.RenderProbe() - renders - 1;
				Assert.All(lights, l => Assert.InRange(l, 0.8f, 1.2f));
				Assert.True(lights.Distinct().Count() > 3);
				Assert.All(pulse, c => Assert.InRange(c.r, 0.1f, 1f));
				Assert.True(pulse.Max(c => c.r) - pulse.Min(c => c.r) > 0.5f);
				Assert.InRange(renders, 2, 3);
				Assert.Empty(StandIn.errors);
			}
		}
	}
}

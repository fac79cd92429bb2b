using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests
{
	// J32: the inspector buttons on the "Tools" scene (`--scene Tools`, `button <Component> <method>`), the test scripts in their
	// own scenes, and the stage's spawner.
	public class ToolTests
	{
		static T Get<T>(object o, string field)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
				if (t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f) return (T)f.GetValue(o);
			throw new MissingFieldException(field);
		}

		static GameObject Go(string name) => GameObject.Find(name);

		static Color Pixel(string file, int x, int y)
		{
			var tex = new Texture2D(1, 1);
			Assert.True(tex.LoadImage(File.ReadAllBytes(file)));
			Assert.Equal((512, 512), (tex.width, tex.height));
			return tex.GetPixels()[y * 512 + x];
		}

		static void Near(Color expected, Color actual, float within)
		{
			Assert.True(Mathf.Abs(expected.r - actual.r) < within && Mathf.Abs(expected.g - actual.g) < within && Mathf.Abs(expected.b - actual.b) < within, expected + " != " + actual);
		}

		// J32: the stage helper groups the materials by name, cleans the props up (materials, colliders by kind) and sorts them; the
		// prefab changer swaps placeholders for prefabs; the children setter puts things on the ground; the scene base lists its
		// actors; the skin merger finds the mannequin's renderers
		[Fact]
		public void InspectorButtonsToolTheStage()
		{
			using (var play = new Play("--scene", "Tools"))
			{
				string shown = play.Run("button StageMakeHelper SaveRendererInfos");
				Assert.Contains("StageMakeHelper.SaveRendererInfos done", shown);
				var helper = play.Find<StageMakeHelper>("StageMakeHelper");
				var groups = Get<List<StageMakeHelper.MatInfo>>(helper, "matInfos");
				Assert.Equal(new[] { "mat_mannequin", "mat_sparks", "Moss", "Rock", "Wall" }, groups.Select(g => g.mat.name));
				Assert.Equal(new[] { "wall_a", "wall_b" }, groups.Last().rens.Select(r => r.name));
				Assert.Equal(5, Get<int>(helper, "matCnt"));
				Assert.Equal(5, Get<List<StageMakeHelper.MatInfo>>(helper, "matInfosWarning").Count);
				Assert.Equal(new[] { -1 }, Get<List<StageMakeHelper.RendererInfo>>(helper, "meshRenInfos").Single(r => r.name == "wall_a").matIdxs);

				play.Run("button StageMakeHelper LoadRendererInfos", "button StageMakeHelper OrderBy");
				Assert.Same(Go("wall_b").GetComponent<MeshRenderer>().sharedMaterial, Go("wall_a").GetComponent<MeshRenderer>().sharedMaterial);
				Assert.True(Go("box_crate").GetComponent<BoxCollider>() && !Go("box_crate").GetComponent<SphereCollider>());
				Assert.Null(Go("decal_arrow").GetComponent<Collider>());
				Assert.True(Go("con_pipe").GetComponent<MeshCollider>().convex);
				Transform props = Go("props").transform;
				Assert.Equal(new[] { "box_crate", "con_pipe", "decal_arrow", "rock_0", "wall_a", "wall_b" }, Enumerable.Range(0, props.childCount).Select(i => props.GetChild(i).name));

				play.Run("button PrefabChanger Change", "button ChildrenSetter Set", "button SceneBase SetSceneActors", "button TestSkinTexMerge AddRenderersFromRoot");
				Transform changer = Go("PrefabChanger").transform;
				Assert.Equal(new[] { "Bush", "Rock", "Rock", "Tree" }, Enumerable.Range(0, changer.childCount).Select(i => changer.GetChild(i).name).OrderBy(n => n));
				Transform tree = changer.Cast<Transform>().Single(t => t.name == "Tree");
				Assert.Equal((new Vector3(-20f, 0f, -3f), "mat_Tree"), (tree.position, tree.GetComponent<MeshRenderer>().sharedMaterial.name));
				Assert.Equal(new Vector3(23f, 0f, 3f), Go("tree_1").transform.position);
				Assert.Equal(0f, Go("tree_0").transform.position.y);
				Assert.Equal(new[] { "container_0", "container_1" }, SceneBase.ins.sceneActors.Select(a => a.name));
				Assert.Equal(new[] { "mesh_torso", "mesh_head" }, Get<List<Renderer>>(play.Find<TestSkinTexMerge>("mannequin"), "renderers").Select(r => r.name));
				Assert.Empty(StandIn.errors);
			}
		}

		// J32: the skin's tools name its grade textures, bake them (albedo: the looks mixed by the rgb mask, darkened by the ambient
		// occlusion; specular likewise) into Resources/Skin/Tex, and copy, swap and duplicate grades and options
		[Fact]
		public void SkinToolsBakeTheGradeTextures()
		{
			using (var play = new Play("--scene", "Tools"))
			{
				var skin = play.Find<Skin>("skin_tools");
				play.Run("button Skin A_TempGSTransfer");
				Assert.Equal(("skin_tools_red", "skin_tools_green", "skin_tools_blue"), (skin.grs[0].r, skin.grs[0].g, skin.grs[0].b));
				Assert.Equal("skin_tools_rgb", Get<string>(skin, "rgbName"));

				string baked = Application.dataPath + "/Resources/Skin/Tex/skin_tools`0`";
				try
				{
					Assert.Contains("Skin.B_MakeAGSTextureFiles done", play.Run("button Skin B_MakeAGSTextureFiles"));
					Near(new Color(0.4f, 0.1f, 0.1f), Pixel(baked + "a.jpg", 10, 300), 0.03f);
					Near(new Color(0.1f, 0.4f, 0.1f), Pixel(baked + "a.jpg", 500, 300), 0.03f);
					Near(new Color(0.45f, 0.45f, 0.45f), Pixel(baked + "sp.png", 10, 300), 0.01f);
					Near(new Color(0.25f, 0.25f, 0.25f), Pixel(baked + "sp.png", 500, 300), 0.01f);
				}
				finally { File.Delete(baked + "a.jpg"); File.Delete(baked + "sp.png"); }

				play.Run("button Skin DuplicateGradeSpecific", "button Skin ChangeTex", "button Skin CopyRtoGB", "button Skin DuplicateOption0");
				Skin.GradeSpecific g0 = skin.gradeSpecifics[0], g1 = skin.gradeSpecifics[1];
				Assert.Equal(("skin_tools_red", "skin_tools_red", "skin_tools_red_sp"), (g0.g.name, g0.b.name, g0.bm.name));
				Assert.Equal(("skin_tools_green", "skin_tools_gold", "skin_tools_gold_sp"), (g1.g.name, g1.b.name, g1.bm.name));
				Assert.NotSame(g0.texs, g1.texs);
				Assert.Equal(2, skin.options.Count);
				Assert.NotSame(skin.options[0], skin.options[1]);
				Assert.Empty(StandIn.errors);
			}
		}

		// J32: User's test buttons add the test items, duplicate the last, fill the profile with the test skin in every grade and
		// save, load back what was saved, and delete the saved data
		[Fact]
		public void UserTestButtonsEditSaveAndLoadTheProfile()
		{
			using (var play = new Play("--scene", "Tools"))
			{
				play.Run("wait 1.5");
				List<SlotItemS> Things() => User.ins.s.pawnSs[0].thingSs;
				int n = Things().Count;
				play.Run("button User AddThingSs", "button User DuplicateLastThingS");
				Assert.Equal(new[] { "armor_vest", "ammo_556", "ammo_556" }, Things().Skip(n).Select(s => s.path));

				play.Run("button User TestSetSIs");
				Assert.Equal(new[] { (0, 0, 0), (1, 1000, -1), (2, 1000, -1), (3, 1000, -1) }, Things().Select(s => (s.skinS.gr, s.slot, s.btn)));
				Assert.All(Things(), s => Assert.Equal(("rifle_m4", "rifle_m4"), (s.path, s.skinS.na)));
				Assert.Contains("\"gr\":3", PlayerPrefs.GetString("userS"));

				play.Run("button User AddThingSs", "button User Load");
				Assert.Equal(4, Things().Count);
				play.Run("button User DeletePlayerPrafs");
				Assert.False(PlayerPrefs.HasKey("userS") || PlayerPrefs.HasKey("csd"));
				Assert.Empty(StandIn.errors);
			}
		}

		// J32: TestNative's sign-in fails (no Google Play here), so score and leaderboard calls fail; billing connects, a purchase
		// stays unpaid and there is nothing to consume
		[Fact]
		public void TestNativeSignInFailsAndBillingStaysUnpaid()
		{
			using (var play = new Play("--scene", "TestNative"))
			{
				try
				{
					string shown = play.Run("wait 0.2");
					Assert.Equal("OnPlayerDisconnected", play.Text("txt_connectStatus"));
					Assert.Contains("Billing init complete inventory contains: 0 products", shown);
					play.Run("type if_score 1200", "click btn_submitScore");
					Assert.Equal("OnScoreSubmited Google Play is not connected.", play.Text("txt_console"));
					play.Run("click btn_leaderboard");
					Assert.Equal("Scores Load Finished\nNo Leaderboard found", play.Text("txt_console"));
					play.Run("click btn_purchase");
					Assert.EndsWith("Product Purchase Failed : 1 Purchase was not paid.", play.Text("txt_console"));
					play.Run("click btn_consume");
					Assert.Equal("IsProductPurchased false", play.Text("txt_console"));
					play.Run("click btn_clearConsole");
					Assert.Equal("", play.Text("txt_console"));
				}
				finally { ForgetTestNative(); }
			}
		}

		// TestNative never lets go of the plugin's static callbacks; later tests in this process must not reach it
		static void ForgetTestNative()
		{
			foreach (Type t in new[] { typeof(GooglePlayConnection), typeof(GooglePlayManager), typeof(AndroidInAppPurchaseManager) })
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
					if (f.GetValue(null) is Delegate d)
						f.SetValue(null, Delegate.Combine(d.GetInvocationList().Where(x => !(x.Target is TestNative)).ToArray()));
		}

		// J32: the machine fires a shot every 0.13 s; each flies to the wall 30 m ahead and goes back to the pool, which reuses it
		[Fact]
		public void TestShotFireMachineFiresPooledShots()
		{
			using (var play = new Play("--scene", "TestShotFireMachine"))
			{
				play.Run("wait 2");
				Shot[] shots = PoolManager.ins.GetComponentsInChildren<Shot>(true);
				Assert.InRange(shots.Length, 2, 4);
				Assert.All(shots.Where(s => !s.gameObject.activeSelf), s => Assert.InRange(s.transform.position.z, 29.4f, 29.6f));
				Assert.Contains(shots, s => s.gameObject.activeSelf && s.transform.position.z > 1f);
				Assert.Empty(StandIn.errors);
			}
		}

		// J32: the skin manager shows its skin in every grade (a preview a grade, painted with the grade's material) and its button
		// lists the skins of the same model; TestDataSave times 300 material builds and paints its mesh with the last; the decal
		// merger writes the specular colour with the smoothness as alpha, named after the texture it replaces
		[Fact]
		public void SkinTestScenesPreviewTimeAndMergeTextures()
		{
			using (var play = new Play("--scene", "TestSkinManager"))
			{
				play.Run("wait 0.2");
				var previews = Get<List<Transform>>(play.Find<TestSkinManager>("TestSkinManager"), "insTrs");
				Assert.Equal(new[] { 0f, 3f, 6f, 9f }, previews.Select(p => p.position.y));
				Material top = previews[3].GetComponentInChildren<MeshRenderer>().sharedMaterial;
				Assert.Equal(Resources.Load<Skin>("Skin/rifle_m4").grs[3].color, top.GetColor("_Color"));
				play.Run("button TestSkinManager SetSkins");
				Assert.Equal(new[] { "rifle_m4", "rifle_m4_desert" }, Get<List<Skin>>(play.Find<TestSkinManager>("TestSkinManager"), "skins").Select(s => s.name).OrderBy(n => n));
				Assert.Empty(StandIn.errors);
			}
			using (var play = new Play("--scene", "TestDataSave"))
			{
				play.Run("wait 1.5");
				Assert.Equal("\n0.03333\n1.03333", play.Text("txt"));
				Material mat = GameObject.Find("preview").GetComponent<MeshRenderer>().sharedMaterial;
				Assert.Equal(("skin_test`4`a", 512), (mat.mainTexture.name, mat.mainTexture.width));
				Assert.Equal("skin_test`4`sp", mat.GetTexture("_SpecGlossMap").name);
			}
			using (var play = new Play("--scene", "TestDecalTexMerge"))
			{
				string file = Application.dataPath + "/Resources/Skin/Decal/tex_sp_rifle.png";
				try
				{
					play.Run("button TestDecalTexMerge Combine");
					Color c = Pixel(file, 511, 0);
					Near(new Color(0.2f, 0.4f, 0.6f), c, 0.005f);
					Assert.Equal(1f, c.a, 2);
					Assert.Equal(0f, Pixel(file, 0, 0).a, 2);
				}
				finally { File.Delete(file); }
			}
		}

		// J32: the team death match stage's spawner keeps two crates on its three spots; a crate taken away comes back on a free spot
		[Fact]
		public void SpawnerRespawnsItsActors()
		{
			using (var play = new Play())
			{
				play.Run("wait 3", "click btn_quickPlay", "click Team death match", "wait 12");
				var spawner = play.Find<Spawner>("Spawner");
				Actor[] Crates() => UnityEngine.Object.FindObjectsOfType<Actor>().Where(a => a.name == "crate(Clone)").ToArray();
				Assert.Equal(2, Crates().Length);
				Assert.Equal(Crates(), spawner.s.spawnInfos[0].actors);
				Vector3[] spots = spawner.s.spawnInfos[0].roots.Select(r => r.position).ToArray();
				Assert.All(Crates(), c => Assert.Contains(c.transform.position, spots));

				Actor taken = Crates()[0], kept = Crates()[1];
				UnityEngine.Object.Destroy(taken.gameObject);
				play.Run("wait 2.2");
				Actor[] now = Crates();
				Assert.Equal(2, now.Length);
				Assert.Contains(kept, now);
				Assert.NotEqual(kept.transform.position, now.Single(c => c != kept).transform.position);
				Assert.Empty(StandIn.errors);
			}
		}
	}
}

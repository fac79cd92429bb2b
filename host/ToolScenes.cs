using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Kit;

namespace Host
{
	// The scenes of the editor and test tools, opened with `--scene <name>`: "Tools" holds the components with inspector buttons
	// (run with `button <Component> <method>`) and what they work on; "TestNative", "TestShotFireMachine", "TestSkinManager",
	// "TestDataSave" and "TestDecalTexMerge" each hold their test script. Textures the skin tools read are 512x512 with real
	// pixels, registered as resources; files the tools write go under the project's Assets folder (Application.dataPath).
	public static class ToolScenes
	{
		public const int TexSize = 512;

		public static void Register()
		{
			StandIn.RegisterScene("Tools", Tools);
			StandIn.RegisterScene("TestNative", TestNative);
			StandIn.RegisterScene("TestShotFireMachine", TestShotFireMachine);
			StandIn.RegisterScene("TestSkinManager", TestSkinManager);
			StandIn.RegisterScene("TestDataSave", TestDataSave);
			StandIn.RegisterScene("TestDecalTexMerge", TestDecalTexMerge);
		}

		// the inspector tools: a stage's props (StageMakeHelper), placeholders to swap for prefabs (PrefabChanger), things to set on
		// the ground (ChildrenSetter), the scene's actors (SceneBase), a skin with its source textures, a mannequin (TestSkinTexMerge)
		// and the user profile with its test items and skin (User)
		static void Tools()
		{
			var ground = new GameObject("Ground").AddComponent<BoxCollider>();
			ground.size = new Vector3(100f, 1f, 100f);
			ground.center = new Vector3(0f, -0.5f, 0f);

			// props named by kind (box_, decal_, con_), materials grouped by the name before a space, children out of order
			var helper = new GameObject("StageMakeHelper").AddComponent<StageMakeHelper>();
			Transform props = new GameObject("props").transform;
			Material wall = Mat("Wall"), wallCopy = Mat("Wall (Instance)"), rock = Mat("Rock"), moss = Mat("Moss");
			Prop(props, "wall_b", new Vector3(-4f, 1f, 0f), wall);
			Prop(props, "rock_0", new Vector3(0f, 0.5f, 4f), rock, moss);
			Prop(props, "wall_a", new Vector3(4f, 1f, 0f), wallCopy);
			Prop(props, "decal_arrow", new Vector3(0f, 0.01f, 0f)).AddComponent<BoxCollider>();
			Prop(props, "box_crate", new Vector3(2f, 0.5f, -4f)).AddComponent<SphereCollider>();
			Prop(props, "con_pipe", new Vector3(-2f, 0.5f, -4f)).AddComponent<MeshCollider>();
			Set(helper, "matInfos", new List<StageMakeHelper.MatInfo>());
			Set(helper, "meshRenInfos", new List<StageMakeHelper.RendererInfo>());
			Set(helper, "matInfosWarning", new List<StageMakeHelper.MatInfo>());
			Set(helper, "rootsForCleanUp", new List<Transform> { props });
			Set(helper, "rootsForOrderBy", new List<Transform> { props });

			// "Rock (1)" and the like become copies of the prefab of the name before the space
			var changer = At(new GameObject("PrefabChanger"), new Vector3(-20f, 0f, 0f)).AddComponent<PrefabChanger>();
			StandIn.BuildPrefabs(() => changer.prefabs = new[] { "Rock", "Tree" }.Select(n => Prop(null, n, Vector3.zero, Mat("mat_" + n)).transform).ToList());
			foreach (var (n, p) in new[] { ("Rock (1)", new Vector3(-22f, 0f, 2f)), ("Rock (2)", new Vector3(-18f, 0f, 2f)), ("Tree (1)", new Vector3(-20f, 0f, -3f)), ("Bush", new Vector3(-20f, 0f, 5f)) })
				At(new GameObject(n), p).transform.SetParent(changer.transform, true);

			// things floating above the ground, set on it with a random turn
			var setter = At(new GameObject("ChildrenSetter"), new Vector3(20f, 0f, 0f)).AddComponent<ChildrenSetter>();
			Set(setter, "mode", ChildrenSetter.Mode.Mode3D);
			foreach (var (n, p) in new[] { ("tree_0", new Vector3(20f, 5f, 0f)), ("tree_1", new Vector3(23f, 12f, 3f)) })
				At(new GameObject(n), p).transform.SetParent(setter.transform, true);

			var sceneBase = new GameObject("SceneBase", typeof(PhotonView)).AddComponent<SceneBase>();
			Transform actors = new GameObject("sceneActors").transform;
			foreach (string n in new[] { "container_0", "container_1" }) new GameObject(n).AddComponent<Actor>().transform.SetParent(actors, false);
			Set(sceneBase, "sceneActorsRoot", actors);
			sceneBase.sceneActors = new List<Actor>();

			SkinTools();

			// a mannequin whose meshes a skin paints; the particle's renderer is left out
			var mannequin = At(new GameObject("mannequin"), new Vector3(0f, 0f, 20f)).AddComponent<TestSkinTexMerge>();
			Transform body = new GameObject("body").transform;
			body.SetParent(mannequin.transform, false);
			Prop(body, "mesh_torso", Vector3.zero, Mat("mat_mannequin"));
			Prop(body, "mesh_head", Vector3.zero, Mat("mat_mannequin"));
			Prop(body, "fx_sparks", Vector3.zero, Mat("mat_sparks")).AddComponent<ParticleSystem>();
			Set(mannequin, "roots", new[] { body });
			Set(mannequin, "renderers", new List<Renderer>());

			var user = new GameObject("User").AddComponent<User>();
			user.csd = new User.CloudSaveData();
			user.s = new User.S
			{
				preferences = new Dictionary<Preference.Type, float> { { Preference.Type.LookSense, 1f }, { Preference.Type.LookZoomSense, 1f }, { Preference.Type.MoveSense, 1f } },
				pawnSs = new List<PawnS> { Prefabs.DefaultPawnS() },
			};
			Set(user, "thingsToAdd", new List<Thing> { Resources.Load<Thing>("armor_vest"), Resources.Load<Thing>("ammo_556") });
			Set(user, "testSkin", Resources.Load<Skin>("Skin/rifle_m4"));
		}

		// a skin of one grade with its source textures (the grade's three looks and their specular maps, the rgb mask choosing between
		// them, ambient occlusion), an option, and a replacement texture for the swap; the baked files go to Resources/Skin/Tex
		static void SkinTools()
		{
			Directory.CreateDirectory(Application.dataPath + "/Resources/Skin/Tex");
			Texture2D TexRef(string n, Func<int, int, Color> px)
			{
				Texture2D t = Tex(n, px);
				StandIn.RegisterResource("Skin/TexRef/" + n, t);
				return t;
			}
			// the rgb mask: red on the left half, green on the right
			Texture2D rgb = TexRef("skin_tools_rgb", (x, y) => x < TexSize / 2 ? new Color(1f, 0f, 0f, 1f) : new Color(0f, 1f, 0f, 1f));
			Texture2D ao = TexRef("skin_tools_ao", (x, y) => new Color(0.5f, 0.5f, 0.5f, 1f));
			Texture2D Look(string n, Color c, float spec) { TexRef(n + "_sp", (x, y) => new Color(spec, spec, spec, 1f)); return TexRef(n, (x, y) => c); }
			var gs = new Skin.GradeSpecific
			{
				r = Look("skin_tools_red", new Color(0.8f, 0.2f, 0.2f, 1f), 0.9f), g = Look("skin_tools_green", new Color(0.2f, 0.8f, 0.2f, 1f), 0.5f),
				b = Look("skin_tools_blue", new Color(0.2f, 0.2f, 0.8f, 1f), 0.1f), texs = new List<Texture2D>(),
			};
			gs.rm = Resources.Load<Texture2D>("Skin/TexRef/skin_tools_red_sp");
			gs.gm = Resources.Load<Texture2D>("Skin/TexRef/skin_tools_green_sp");
			gs.bm = Resources.Load<Texture2D>("Skin/TexRef/skin_tools_blue_sp");

			var skin = new GameObject("skin_tools").AddComponent<Skin>();
			skin.path = "Skin/skin_tools";
			skin.fullName = new JLang.Data("Tool skin", "도구 스킨");
			skin.gradeSpecifics = new List<Skin.GradeSpecific> { gs };
			skin.grs = new List<Skin.GradeRef>();
			skin.options = new List<Option> { new Option.StatMultiply { thingType = Thing.Type.All } };
			Set(skin, "overWriteNewTexture", true);
			Set(skin, "matRef", Mat("mat_skin_tools"));
			Set(skin, "ao", ao);
			Set(skin, "rgb", rgb);
			Set(skin, "texOld", gs.b);
			Set(skin, "texNew", Tex("skin_tools_gold", (x, y) => new Color(1f, 0.8f, 0.2f, 1f)));
			Set(skin, "texNew_m", Tex("skin_tools_gold_sp", (x, y) => new Color(0.7f, 0.7f, 0.7f, 1f)));
		}

		// the Google Play and billing test screen: its status and console texts, the score field and a button for each call
		static void TestNative()
		{
			Transform canvas = Canvas();
			var native = Ui("TestNative", canvas).gameObject.AddComponent<TestNative>();
			Set(native, "LEADERBOARD_ID", "CgkIoutpostEAIQAQ");
			Set(native, "LEADERBOARD_NAME", "Outpost ranking");
			Filler.Fill(native);
			foreach (var (n, m) in new[] { ("btn_submitScore", "OnClick_subMitScore"), ("btn_leaderboard", "OnClick_getLeaderboardList"), ("btn_purchase", "OnClick_testPurchse"),
				("btn_consume", "Onclick_consmum"), ("btn_clearConsole", "OnClick_clearConsole") })
				StandIn.Wire(Ui(n, canvas, typeof(Button)).GetComponent<Button>().onClick, native, m);
		}

		// a machine firing a shot every 0.13 s at a wall 30 m ahead; the shots come from and go back to the pool
		static void TestShotFireMachine()
		{
			new GameObject("PoolManager").AddComponent<PoolManager>();
			var machine = At(new GameObject("TestShotFireMachine"), new Vector3(0f, 1f, 0f)).AddComponent<TestShotFireMachine>();
			Shot shot = null;
			StandIn.BuildPrefabs(() => shot = new GameObject("shot_test").AddComponent<Shot>());
			Set(machine, "p_shot", shot);
			var wall = At(new GameObject("wall"), new Vector3(0f, 1f, 30f)).AddComponent<BoxCollider>();
			wall.size = new Vector3(20f, 10f, 1f);
		}

		// the preview grid of the main weapon's skins: one column a skin, one row a grade
		static void TestSkinManager()
		{
			var manager = new GameObject("TestSkinManager").AddComponent<TestSkinManager>();
			Skin rifle = Resources.Load<Skin>("Skin/rifle_m4");
			Set(manager, "skin", rifle);
			Set(manager, "util", new GameObject("util").AddComponent<TestDecalTexMerge>());
			Set(manager, "skins", new List<Skin> { rifle });
			Set(manager, "insTrs", new List<Transform>());
			Set(manager, "offset", new Vector2(2f, 3f));
		}

		// the timing of 300 material builds of a skin's fifth grade, shown on a text, the last material put on a mesh
		static void TestDataSave()
		{
			Transform canvas = Canvas();
			var test = Ui("TestDataSave", canvas).gameObject.AddComponent<TestDataSave>();
			Skin skin = null;
			StandIn.BuildPrefabs(() =>
			{
				skin = new GameObject("skin_test").AddComponent<Skin>();
				skin.grs = Enumerable.Range(0, 5).Select(i => new Skin.GradeRef { color = Color.Lerp(Color.white, new Color(1f, 0.75f, 0.2f, 1f), i / 4f), decals = new List<string>() }).ToList();
				Set(skin, "matRef", Mat("mat_skin_test"));
			});
			StandIn.RegisterResource("Skin/Tex/skin_test`4`a", Tex("skin_test`4`a", (x, y) => new Color(x / (float)TexSize, y / (float)TexSize, 0.5f, 1f)));
			StandIn.RegisterResource("Skin/Tex/skin_test`4`sp", Tex("skin_test`4`sp", (x, y) => new Color(0.6f, 0f, 0f, 0.8f)));
			Set(test, "skin", skin);
			Set(test, "meshRen", Prop(null, "preview", Vector3.zero, Mat("mat_preview")).GetComponent<MeshRenderer>());
			Filler.Fill(test);
		}

		// a specular map and a smoothness map merged into one texture file named after the texture it replaces
		static void TestDecalTexMerge()
		{
			const string path = "/Resources/Skin/Decal";
			Directory.CreateDirectory(Application.dataPath + path);
			var merge = new GameObject("TestDecalTexMerge").AddComponent<TestDecalTexMerge>();
			merge.tex_sp0 = Tex("tex_sp0", (x, y) => new Color(0.2f, 0.4f, 0.6f, 1f));
			merge.tex_sm = Tex("tex_sm", (x, y) => new Color(x / (TexSize - 1f), 0f, 0f, 1f));
			merge.texToReplace = Tex("tex_sp_rifle", (x, y) => Color.black);
			Set(merge, "pathName", path);
		}

		public static Texture2D Tex(string name, Func<int, int, Color> px)
		{
			var t = new Texture2D(TexSize, TexSize) { name = name };
			var c = new Color[TexSize * TexSize];
			for (int i = 0; i < c.Length; i++) c[i] = px(i % TexSize, i / TexSize);
			t.SetPixels(c);
			t.Apply();
			return t;
		}

		static Material Mat(string name) => new Material((Shader)null) { name = name };

		static GameObject Prop(Transform parent, string name, Vector3 at, params Material[] mats)
		{
			var go = At(new GameObject(name), at);
			if (parent) go.transform.SetParent(parent, true);
			if (mats.Length > 0) go.AddComponent<MeshRenderer>().sharedMaterials = mats;
			return go;
		}

		static GameObject At(GameObject go, Vector3 position)
		{
			go.transform.position = position;
			return go;
		}

		static Transform Canvas()
		{
			new GameObject("EventSystem", typeof(EventSystem));
			return new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
		}

	}
}

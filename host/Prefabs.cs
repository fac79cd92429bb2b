using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host
{
	// The prefabs the scripts load through Resources, built once at boot: items at their `path`, which is their name (as Ride
	// matches a path with an item's name), with a view model "SIH/<name>_v" (the gear screen's preview, a skin's prefabToView);
	// skins "Skin/<name>" (one per item and character, named as the item or pawn it dresses, plus a second skin of the main
	// weapon and of the survivor); pawns "<name>" (the path GameManager also spawns bots from); rides "Rides/<name>". Stage play adds what only it needs.
	public static class Prefabs
	{
		// a pawn's slots, in the order SlotItemS.slot counts them; the four weapons' slots are those GameInfo.slotTypes lets onto
		// the shortcut bar (the pistol a second gun, WeaponB, whose ammo trades refresh as WeaponA's do; the knife in the right hand),
		// as is the last, where a skill socketed in the weapon in hand goes
		public static readonly Slot.Type[] slotTypes = { Slot.Type.WeaponA, Slot.Type.WeaponB, Slot.Type.HandR, Slot.Type.Consumable, Slot.Type.Amor, Slot.Type.ActiveSkill };
		public static readonly string[] pawnPaths = { "survivor", "scout" }, ridePaths = { "Rides/jeep", "Rides/buggy" };
		public static readonly string[] characterSkins = { "survivor", "survivor_urban" }, mainWeaponSkins = { "rifle_m4", "rifle_m4_desert" };

		// the grade colours of every skin, one per GameInfo grade (Common, Rare, Epic, Legend)
		static readonly Color[] gradeColors = { Color.white, new Color(0.3f, 0.6f, 1f, 1f), new Color(0.7f, 0.3f, 1f, 1f), new Color(1f, 0.75f, 0.2f, 1f) };
		static readonly float[] gradeMultis = { 1f, 1.05f, 1.1f, 1.2f };
		static readonly Dictionary<string, SlotItem> items = new Dictionary<string, SlotItem>();
		static readonly Dictionary<string, Ride> rides = new Dictionary<string, Ride>();
		static UiActorDescription description;

		public static void Register()
		{
			items.Clear(); rides.Clear();
			StandIn.BuildPrefabs(Build);
		}

		static void Build()
		{
			description = Description();

			Ammo a556 = Item<Ammo>("ammo_556", "5.56mm rounds", "5.56mm 탄", Thing.Type.Ammo, Slot.Type.Ammo, 30, 1f, R(StatType.Mass, 0.01f));
			Ammo a9 = Item<Ammo>("ammo_9mm", "9mm rounds", "9mm 탄", Thing.Type.Ammo, Slot.Type.Ammo, 12, 1f, R(StatType.Mass, 0.01f));
			a556.canStack = a9.canStack = true;
			Gun(Item<WeaponHuman>("rifle_m4", "M4 rifle", "M4 소총", Thing.Type.AutomaticRifle, Slot.Type.WeaponA, 1, 300f,
				R(StatType.Power, 24f, 1.2f), R(StatType.AtkInterval, 0.1f), R(StatType.MagCapa, 30f), R(StatType.ReloadTime, 2.2f), R(StatType.AtkRange, 150f),
				R(StatType.AccuracyFactor, 1f), R(StatType.ShotSpeed, 400f), R(StatType.KnockBack, 1f), R(StatType.CrtChance, 0.05f), R(StatType.CrtRate, 1.5f),
				R(StatType.MaxAmmoCapa, 180f), R(StatType.Mass, 3.5f), R(StatType.ReloadReduceRate, 0f)), a556, true, 10f);
			Gun(Item<WeaponHuman>("pistol_p9", "P9 pistol", "P9 권총", Thing.Type.Pistol, Slot.Type.WeaponB, 1, 120f,
				R(StatType.Power, 18f, 1f), R(StatType.AtkInterval, 0.25f), R(StatType.MagCapa, 12f), R(StatType.ReloadTime, 1.4f), R(StatType.AtkRange, 60f),
				R(StatType.AccuracyFactor, 1.2f), R(StatType.ShotSpeed, 300f), R(StatType.KnockBack, 0.5f), R(StatType.CrtChance, 0.05f), R(StatType.CrtRate, 1.5f),
				R(StatType.MaxAmmoCapa, 72f), R(StatType.Mass, 1f), R(StatType.ReloadReduceRate, 0f)), a9, false, 8f);
			Held(Item<WeaponHuman>("knife_combat", "Combat knife", "전투 나이프", Thing.Type.Knife, Slot.Type.HandR, 1, 80f,
				R(StatType.Power, 40f, 2f), R(StatType.AtkInterval, 0.6f), R(StatType.AtkRange, 1.6f), R(StatType.KnockBack, 2f), R(StatType.CrtChance, 0.1f),
				R(StatType.CrtRate, 2f), R(StatType.Mass, 0.4f)), 15f).defensePoint = 15f;
			WeaponHuman grenade = Held(Item<WeaponHuman>("grenade_frag", "Frag grenade", "세열 수류탄", Thing.Type.Grenade, Slot.Type.Consumable, 3, 40f,
				R(StatType.Power, 120f, 5f), R(StatType.AtkInterval, 1f), R(StatType.AtkRange, 6f), R(StatType.ShotSpeed, 14f), R(StatType.KnockBack, 8f),
				R(StatType.Mass, 0.4f)), 40f);
			grenade.canStack = true;
			grenade.overridePShot = Projectile("shot_grenade_frag", 1f, Blast("explosion_frag", grenade.statRs.Get(StatType.AtkRange).i));
			Item<Thing>("armor_vest", "Kevlar vest", "방탄 조끼", Thing.Type.None, Slot.Type.Amor, 1, 200f, R(StatType.Defense, 10f, 2f), R(StatType.Mass, 4f));

			// one skin per item (its default look) and a second look of the main weapon
			foreach (SlotItem i in items.Values)
				SkinOf(i.name, i.fullName, i, Resources.Load<Transform>("SIH/" + i.name + "_v"), MainStat(i),
					i is WeaponBase && i.slotType != Slot.Type.Consumable ? Opt(StatType.CrtChance, 1.2f, ((Thing)i).type) : null);
			SlotItem rifle = items["rifle_m4"];
			SkinOf("rifle_m4_desert", new JLang.Data("M4 rifle (desert)", "M4 소총 (사막)"), rifle, Resources.Load<Transform>("SIH/rifle_m4_v"), StatType.Power,
				Opt(StatType.AtkInterval, 0.9f, Thing.Type.AutomaticRifle));

			PawnHuman survivor = Pawn("survivor", "Survivor", "생존자", "A steady all-rounder.", "균형 잡힌 생존자.",
				R(StatType.Hp, 100f, 5f), R(StatType.HpRegen, 1f), R(StatType.Stamina, 100f, 2f), R(StatType.StaminaRegen, 15f), R(StatType.Strength, 10f));
			PawnHuman scout = Pawn("scout", "Scout", "정찰병", "Light and fast, with less health.", "가볍고 빠르지만 체력이 적습니다.",
				R(StatType.Hp, 85f, 4f), R(StatType.HpRegen, 1.5f), R(StatType.Stamina, 130f, 3f), R(StatType.StaminaRegen, 20f), R(StatType.Strength, 8f));
			SkinOf("survivor", survivor.fullName, survivor, null, StatType.Hp, Opt(StatType.Stamina, 1.1f, Thing.Type.All));
			SkinOf("survivor_urban", new JLang.Data("Survivor (urban)", "생존자 (도시)"), survivor, null, StatType.Hp, Opt(StatType.HpRegen, 1.5f, Thing.Type.All));
			SkinOf("scout", scout.fullName, scout, null, StatType.Stamina, Opt(StatType.StaminaRegen, 1.2f, Thing.Type.All));

			Ride("jeep", "Jeep", "지프", "Sturdy and steady.", "튼튼하고 안정적입니다.", 20f, R(StatType.Hp, 400f, 20f), R(StatType.Mass, 1500f));
			Ride("buggy", "Buggy", "버기", "Light and quick.", "가볍고 빠릅니다.", 25f, R(StatType.Hp, 250f, 12f), R(StatType.Mass, 800f));

			survivor.s = Starter("Survivor", survivor.path, "survivor");
			scout.s = Starter("Scout", scout.path, "scout");
		}

		// the first profile: the survivor with the starting gear in its slots, its two skins, a spare rifle in another look, both rides
		public static PawnS DefaultPawnS()
		{
			PawnS s = Starter("Survivor", pawnPaths[0], "survivor");
			s.skins.Add(new SkinS { na = "survivor_urban", gr = 1, l = 1, q = 1 });
			SlotItemS spare = Copy("rifle_m4", 1000);
			spare.skinS = new SkinS { na = "rifle_m4_desert", gr = 1, l = 1, q = 1 };
			spare.q = 2;
			s.thingSs.Add(spare);
			s.rideSs.AddRange(ridePaths.Select(p => Copy(rides[p].s)));
			StageTrade.Profile(s);
			return s;
		}

		static PawnS Starter(string name, string path, string skin)
		{
			PawnS s = TitleScene.NewPawnS(name, path);
			s.skins.Add(new SkinS { na = skin, gr = 0, l = 1, q = 1 });
			s.thingSs.AddRange(new[] { "rifle_m4", "pistol_p9", "knife_combat", "grenade_frag", "armor_vest" }.Select((n, i) => Copy(n, i)));
			s.thingSs[0].btn = 0;
			return s;
		}

		static SlotItemS Copy(string item, int slot)
		{
			SlotItemS s = items[item].s.Duplicate();
			s.slot = slot;
			s.q = items[item].packUnit;
			return s;
		}

		static RideS Copy(RideS r) => new RideS
		{
			path = r.path, lv = r.lv, capacity = r.capacity, stats = r.stats.Select(x => (StatS)x.Clone()).ToList(), thingSs = new List<SlotItemS>(), buffSs = new List<BuffS>(),
		};

		// the description every actor shows its stats with (UiActorDescription.GetData), and the thing-type table options name their stats from
		static UiActorDescription Description()
		{
			var d = new GameObject("uiAd").AddComponent<UiActorDescription>();
			d.uiAds = new GameObject("uiAds").AddComponent<UiActorDescriptionSub>();
			d.statInfos = new List<UiActorDescription.StatInfo>
			{
				Info(StatType.Hp, "HP", "체력"), Info(StatType.HpRegen, "HP regen", "체력 회복", "/s"), Info(StatType.Stamina, "Stamina", "스태미나"),
				Info(StatType.StaminaRegen, "Stamina regen", "스태미나 회복", "/s"), Info(StatType.Strength, "Strength", "근력"), Info(StatType.Defense, "Defense", "방어력"),
				Info(StatType.Power, "Power", "공격력"), Info(StatType.AtkInterval, "Attack interval", "공격 간격", "s"), Info(StatType.MagCapa, "Magazine", "탄창"),
				Info(StatType.ReloadTime, "Reload time", "재장전 시간", "s"), Info(StatType.AtkRange, "Range", "사거리", "m"), Info(StatType.AccuracyFactor, "Accuracy", "정확도"),
				Info(StatType.ShotSpeed, "Shot speed", "탄속", "m/s"), Info(StatType.KnockBack, "Knockback", "넉백"), Info(StatType.CrtChance, "Critical chance", "치명타 확률", "%", 100f),
				Info(StatType.CrtRate, "Critical damage", "치명타 배율", "x"), Info(StatType.MaxAmmoCapa, "Max ammo", "최대 탄약"), Info(StatType.Mass, "Weight", "무게", "kg"),
			};
			d.uiAds.thingTypes = Enum.GetValues(typeof(Thing.Type)).Cast<Thing.Type>().Select(t => new UiActorDescriptionSub.ThingTypeInfo
			{
				type = t, name = new JLang.Data(t.ToString(), t.ToString()), uiADSs = new List<UiActorDescription> { d },
			}).ToList();
			return d;
		}

		static UiActorDescription.StatInfo Info(StatType t, string en, string ko, string suffix = "", float multiplier = 1f) => new UiActorDescription.StatInfo
		{
			t = t, name = new JLang.Data(en, ko), prefix = new JLang.Data("", ""), suffix = new JLang.Data(suffix, suffix), multiplier = multiplier,
		};

		// an item: the component on an object with a rigidbody and a mesh its skin paints (TestSkinTexMerge), its saved state `s`
		// (level 1 stats, default skin of its own name) and its view model "SIH/<name>_v"
		internal static T Item<T>(string name, string en, string ko, Thing.Type type, Slot.Type slot, int packUnit, float price, params StatR[] stats) where T : Thing
		{
			var go = new GameObject(name, typeof(Rigidbody));
			Mesh(go.transform, name, go.AddComponent<TestSkinTexMerge>());
			T item = go.AddComponent<T>();
			Actor(item, name, en, ko, price);
			// every thing wears: its condition, whole unless it says otherwise
			if (!stats.Any(r => r.t == StatType.Condition)) stats = stats.Append(R(StatType.Condition, 100f)).ToArray();
			item.type = type;
			item.slotType = slot;
			item.packUnit = packUnit;
			item.statRs = stats.ToList();
			item.s = new SlotItemS
			{
				path = name, skinS = new SkinS { na = name, gr = 0, l = 1, q = 1 }, l = 1, q = 1, price = new StatS { c = price, i = price, m = price },
				statSs = stats.Select(S).ToList(), datas = new List<ActorData>(), socketeds = new List<string>(), subSiSlot = new List<int>(),
			};
			StandIn.RegisterResource(name, item);

			var view = new GameObject(name + "_v");
			Mesh(view.transform, name, view.AddComponent<TestSkinTexMerge>());
			StandIn.RegisterResource("SIH/" + name + "_v", view.transform);
			items[name] = item;
			return item;
		}

		// a gun loads its ammo and keeps the rounds in its magazine (ActorData AmmoInMag); it fires while the button is held (an
		// automatic rifle) or when it is let go, aims with the aim button (zoomed in, through its scope if it has one), and has a
		// first-person model (its Animator plays fire, reload, hide and ready; the muzzle its shots leave from, with the flash)
		// held before the camera in the poses WeaponHuman eases it to, besides the one in the hand (with its own muzzle)
		static void Gun(WeaponHuman gun, Ammo ammo, bool scope, float offense)
		{
			gun.ammo = ammo;
			gun.s.datas.Add(new ActorData { type = ActorData.Type.AmmoInMag, v = gun.statRs.Get(StatType.MagCapa).i });
			Set(gun, "hasAimBtn", true);
			Set(gun, "hasScope", scope);
			gun.fpsWeapon = Model(gun.transform, "fps_" + gun.name, typeof(Animator));
			Transform muzzle = Child(gun.fpsWeapon, "muzzle", new Vector3(0f, 0.05f, 0.6f));
			Set(gun, "fireRoot", muzzle);
			Set(gun, "muzzlePtc", muzzle.gameObject.AddComponent<ParticleSystem>());
			Set(gun, "renders_onScopeDisable", scope ? gun.fpsWeapon.GetComponentsInChildren<Renderer>(true) : new Renderer[0]);
			Set(gun, "lPos_normal", new Vector3(0.15f, -0.15f, 0.25f));
			Set(gun, "lPos_zoom", new Vector3(0f, -0.08f, 0.2f));
			Set(gun, "lPos_sprint", new Vector3(0.1f, -0.25f, 0.15f));
			Set(gun, "lAng_sprint", new Vector3(10f, -40f, 0f));
			Set(gun, "lPos_reload", new Vector3(0.1f, -0.25f, 0.2f));
			Set(gun, "lAng_reload", new Vector3(30f, 0f, 0f));
			Held(gun, offense);
			Set(gun, "fireRootTps", Child(gun.tpsWeapon, "muzzleTps", new Vector3(0f, 0.05f, 0.6f)));
			if (!ammo.p_shot) ammo.p_shot = Projectile("shot_" + ammo.name, 0f, null);
		}

		// a weapon's third-person model: in the hand of a pawn seen by others, with a collider (off while it is held); and the
		// offense its blows carry (a hit is guarded when the target's weapon in defense has as much defense)
		static WeaponHuman Held(WeaponHuman w, float offense)
		{
			w.offensePoint = offense;
			w.tpsWeapon = Model(w.transform, "tps_" + w.name, typeof(BoxCollider));
			return w;
		}

		static Transform Model(Transform item, string name, Type part)
		{
			var go = new GameObject(name, part);
			go.transform.SetParent(item, false);
			Mesh(go.transform, item.name, null);
			return go.transform;
		}

		// a projectile that hits the world and the hit boxes, falling with gravityFactor (a thrown grenade) and bursting into the
		// blast if it has one
		static Shot Projectile(string name, float gravityFactor, Explosion blast)
		{
			var shot = new GameObject(name).AddComponent<Shot>();
			Set(shot, "lMask", (LayerMask)(1 | 1 << HitBoxLayer));
			Set(shot, "gravityFactor", gravityFactor);
			Set(shot, "p_explosion", blast);
			return shot;
		}

		// a blast that hurts each pawn (its capsule, so once) within the radius
		static Explosion Blast(string name, float radius)
		{
			var blast = new GameObject(name).AddComponent<Explosion>();
			Set(blast, "radius", radius);
			Set(blast, "lMask", (LayerMask)(1 << PawnLayer));
			return blast;
		}

		// tr, rg and pView are kept in the prefab too (serialized fields): PawnHuman.Awake reads rg before Actor.Awake sets it
		static void Actor(Actor a, string name, string en, string ko, float price)
		{
			a.tr = a.transform; a.rg = a.GetComponent<Rigidbody>(); a.pView = a.GetComponent<PhotonView>();
			a.path = name;
			a.fullName = new JLang.Data(en, ko);
			a.description = new JLang.LongData(en, ko);
			a.icon = Resources.Load<Sprite>("Icons/" + name);
			a.uiAd = description;
			a.priceR = new StatR { i = price, f = 1.8f };
		}

		static StatType MainStat(SlotItem i) => i.statRs.Get(StatType.Power) != null ? StatType.Power : i.statRs.Get(StatType.Defense) != null ? StatType.Defense : StatType.Mass;

		// a skin: one look of the actor it applies to, in every grade (grs and gradeSpecifics in step, a stat multiplier per
		// grade); grade N unlocks its first N options
		internal static Skin SkinOf(string name, JLang.Data fullName, Actor apply, Transform view, StatType multiplied, Option option)
		{
			var skin = new GameObject(name).AddComponent<Skin>();
			skin.path = "Skin/" + name;
			skin.fullName = fullName;
			skin.description = new JLang.LongData(fullName.en, fullName.ko);
			skin.icon = Resources.Load<Sprite>("Icons/" + name);
			skin.uiAd = description;
			skin.priceR = new StatR { i = 50f, f = 1.8f };
			skin.prefabToApply = apply;
			skin.prefabToView = view;
			skin.statMultis = new List<Skin.StatMulti> { new Skin.StatMulti { type = multiplied, multi = gradeMultis.ToArray() } };
			skin.options = option == null ? new List<Option>() : new List<Option> { option };
			skin.grs = gradeColors.Select((c, i) => new Skin.GradeRef { color = c, r = name + "_r" + i, g = name + "_g" + i, b = name + "_b" + i, decals = new List<string>() }).ToList();
			skin.gradeSpecifics = gradeColors.Select(c => new Skin.GradeSpecific { texs = new List<Texture2D>() }).ToList();
			Set(skin, "matRef", new Material((Shader)null) { name = "mat_" + name });
			StandIn.RegisterResource(skin.path, skin);
			return skin;
		}

		// a stat multiplied by the skin's option; on the item itself, or on the pawn for thing type All
		internal static Option Opt(StatType stat, float multi, Thing.Type thingType)
		{
			var o = new Option.StatMultiply { thingType = thingType, isApplySelfOnly = thingType != Thing.Type.All };
			Set(o, "type", stat); Set(o, "i", multi); Set(o, "f", 0.05f);
			return o;
		}

		// the layers a pawn uses: its capsule (what detectors and the ground probe see; 8, the layer platforms, traps and the
		// spawner check for a pawn) and its hit boxes (what shots and melee hit; 9, the layer SetupRagdoll keeps them on)
		public const int PawnLayer = 8, HitBoxLayer = 9;

		// a human pawn: rigidbody, capsule, view, the body (BodyHumanTps with an Animator and a LODGroup of two skinned meshes whose
		// materials a skin sets; a spine with the head the first-person camera rests on in third person, hands, hit boxes and sounds),
		// the first-person rig (fpsBody pitching with the look, the camera root with its camera and effects, the root fps models
		// hang on), a mark, the bot's brain (off: GameManager's bots switch it on), its slots and stats
		static PawnHuman Pawn(string name, string en, string ko, string descEn, string descKo, params StatR[] stats)
		{
			var go = new GameObject(name, typeof(Rigidbody), typeof(CapsuleCollider), typeof(PhotonView), typeof(AudioSource));
			go.layer = PawnLayer;
			var capsule = go.GetComponent<CapsuleCollider>();
			capsule.height = 1.8f; capsule.radius = 0.35f; capsule.center = new Vector3(0f, 0.9f, 0f);
			var bodyGo = new GameObject("body", typeof(Animator), typeof(LODGroup));
			bodyGo.transform.SetParent(go.transform, false);
			var meshes = new[] { "mesh_lod0", "mesh_lod1" }.Select(m =>
			{
				var r = new GameObject(m).AddComponent<SkinnedMeshRenderer>();
				r.transform.SetParent(bodyGo.transform, false);
				r.sharedMaterials = new[] { new Material((Shader)null) { name = "mat_" + name } };
				return r;
			}).ToArray();
			bodyGo.GetComponent<LODGroup>().SetLODs(meshes.Select((m, i) => new LOD(0.5f / (i + 1), new Renderer[] { m })).ToArray());
			Set(bodyGo.AddComponent<VisibilityCheck_lod>(), "renderers", meshes.Cast<Renderer>().ToArray());
			var body = bodyGo.AddComponent<BodyHumanTps>();
			body.tr = bodyGo.transform;
			Set(body, "skins", meshes);
			Set(body, "headMatFps", new Material((Shader)null) { name = "mat_headFps" });
			Transform spine = Child(bodyGo.transform, "spine", new Vector3(0f, 1.1f, 0f)), head = Child(spine, "head", new Vector3(0f, 0.5f, 0f));
			body.handR = Child(spine, "handR", new Vector3(0.25f, 0f, 0.3f));
			body.handL = Child(spine, "handL", new Vector3(-0.25f, 0f, 0.3f));
			body.handREquipRoot = Child(body.handR, "handREquipRoot", Vector3.zero);
			body.handLEquipRoot = Child(body.handL, "handLEquipRoot", Vector3.zero);
			HitBox(head, "hitBox_head", new Vector3(0.3f, 0.3f, 0.3f), DmgType.HeadShot, 2f);
			HitBox(spine, "hitBox_chest", new Vector3(0.5f, 0.7f, 0.3f), DmgType.Default, 1f);
			HitBox(bodyGo.transform, "hitBox_legs", new Vector3(0.4f, 0.8f, 0.3f), DmgType.Default, 0.7f).transform.localPosition = new Vector3(0f, 0.4f, 0f);
			body.sound = new BodyHumanTps.Sound
			{
				underWater = Clip("underWater"), swim = Clip("swim"), breathNormal = Clip("breathNormal"), breathRun = Clip("breathRun"), breathExhaust = Clip("breathExhaust"),
				voiceSurprise = Clip("voiceSurprise"), ac_hurts = new[] { Clip("hurt") }, ac_dies = new[] { Clip("die") }, ac_shouts = new[] { Clip("shout") },
			};
			body.ac_footSteps = new[] { Clip("footStep") };
			body.ac_footStepsOnWater = new[] { Clip("footStepOnWater") };
			var merge = go.AddComponent<TestSkinTexMerge>();
			Set(merge, "roots", new[] { bodyGo.transform });
			Set(merge, "renderers", meshes.Cast<Renderer>().ToList());
			var mark = new GameObject("uiMark").AddComponent<UiMarkController>();
			mark.transform.SetParent(go.transform, false);
			mark.markOffsetY = 2.1f;

			// the first-person rig; its camera root stays off until the local pawn's Start turns it on
			Transform fpsBody = Child(go.transform, "fpsBody", new Vector3(0f, 1f, 0f));
			Transform fpsCamRoot = Child(fpsBody, "fpsCamRoot", new Vector3(0f, 0.4f, 0f)), fpsMeshRoot = Child(fpsBody, "fpsMeshRoot", new Vector3(0f, 0.42f, 0f));
			fpsCamRoot.gameObject.SetActive(false);
			var fpsCam = fpsCamRoot.gameObject.AddComponent<CamHumanFps>();
			fpsCam.camRoot = fpsCamRoot;
			fpsCam.camTr = Child(fpsCamRoot, "camTr", Vector3.zero);
			var camGo = new GameObject("cam_fps", typeof(Camera), typeof(CamEffect));
			camGo.transform.SetParent(fpsCam.camTr, false);
			fpsCam.cam = camGo.GetComponent<Camera>();
			fpsCam.cam.fieldOfView = 50f;
			// the shield: a hit box of factor zero (a block), with its own body so a shot hits it and not the pawn behind
			var shield = HitBox(go.transform, "shieldBoxCol", new Vector3(0.8f, 1.2f, 0.2f), DmgType.Default, 0f).GetComponent<BoxCollider>();
			shield.transform.localPosition = new Vector3(0f, 1.2f, 0.5f);
			var weaponSource = Child(go.transform, "aSource_weapon", new Vector3(0f, 1.4f, 0.3f)).gameObject.AddComponent<AudioSource>();

			var pawn = go.AddComponent<PawnHuman>();
			Actor(pawn, pawnPaths.First(p => p == name), en, ko, 0f);
			pawn.description = new JLang.LongData(descEn, descKo);
			pawn.centerOffset = new Vector3(0f, 1f, 0f);
			pawn.isExposed = true;
			pawn.body = body;
			pawn.anim = bodyGo.GetComponent<Animator>();
			// the dash clip's root motion, forward; the state's behaviour holds movedByRMotion on while it plays, so the body takes it
			StandIn.SetRootMotion(pawn.anim, "Dash", new Vector3(0f, 0f, 5f));
			var dash = ScriptableObject.CreateInstance<SetTJump>();
			dash.tJump = 1f;
			Set(dash, "movedByRMotionIn", true);
			StandIn.AddStateBehaviour(pawn.anim, "Dash", dash);
			pawn.aSource = go.GetComponent<AudioSource>();
			pawn.aSource_weapon = weaponSource;
			pawn.shieldBoxCol = shield;
			pawn.headScreen = Child(go.transform, "headScreen", new Vector3(0f, 1.6f, 0f));
			pawn.fpsBody = fpsBody;
			pawn.fpsMeshRoot = fpsMeshRoot;
			Set(pawn, "fpsCamRoot", fpsCamRoot);
			Set(pawn, "fpsCamRoot_head", head);
			Set(pawn, "fpsCam", fpsCam);
			Set(pawn, "spine", spine);
			Set(pawn, "spineOffsetForGun", new Vector3(0f, 90f, 0f));
			pawn.statRs = stats.ToList();
			pawn.slots = slotTypes.Select(t => new Slot { type = t }).ToList();
			pawn.btnThings = new List<Thing> { null };

			var ai = go.AddComponent<PawnHumanAi>();
			ai.enabled = false;
			var detector = new DetectorOnlyDistance();
			Set(detector, "tr", go.transform); Set(detector, "caller", ai); Set(detector, "lMask", (LayerMask)(1 << PawnLayer)); Set(detector, "dist", 30f); Set(detector, "lostDist", 60f);
			ai.detector = detector;
			StandIn.RegisterResource(pawn.path, pawn);
			return pawn;
		}

		// a hit box: a kinematic trigger on the hit box layer that hands a hit on to the pawn, scaled by its factor
		static ActorHitBox HitBox(Transform bone, string name, Vector3 size, DmgType type, float factor)
		{
			var go = new GameObject(name, typeof(Rigidbody));
			go.transform.SetParent(bone, false);
			go.layer = HitBoxLayer;
			go.GetComponent<Rigidbody>().isKinematic = true;
			go.GetComponent<Rigidbody>().useGravity = false;
			var box = go.AddComponent<BoxCollider>();
			box.size = size; box.isTrigger = true;
			var hb = go.AddComponent<ActorHitBox>();
			hb.dmgType = type; hb.dmgFactor = factor;
			return hb;
		}

		static Transform Child(Transform parent, string name, Vector3 localPos)
		{
			var t = new GameObject(name).transform;
			t.SetParent(parent, false);
			t.localPosition = localPos;
			return t;
		}

		static AudioClip Clip(string name) => Resources.Load<AudioClip>("Sounds/" + name);

		// a car for the lobby showroom, the race and the stage: rigidbody, box, view (its state synced by RideCarNet), engine sound source, a mesh that is its body
		// (it trails the car while driven), no weapons of its own, the camera behind it (its root turns on when the car takes the
		// controls) and the point the rider gets out at; maxSpeed in metres a second
		static RideCar Ride(string name, string en, string ko, string descEn, string descKo, float maxSpeed, params StatR[] stats)
		{
			var go = new GameObject(name, typeof(Rigidbody), typeof(BoxCollider), typeof(PhotonView), typeof(AudioSource));
			go.GetComponent<BoxCollider>().size = new Vector3(2f, 1.5f, 4f);
			go.GetComponent<BoxCollider>().center = new Vector3(0f, 0.75f, 0f);
			var ride = go.AddComponent<RideCar>();
			Actor(ride, ridePaths.First(p => p.EndsWith("/" + name)), en, ko, 0f);
			ride.description = new JLang.LongData(descEn, descKo);
			ride.aSource = go.GetComponent<AudioSource>();
			ride.maxSpeed = maxSpeed;
			ride.centerOfMass = new Vector3(0f, -0.5f, 0f);
			ride.statRs = stats.ToList();
			ride.slots = new List<Slot>();
			ride.btnThings = new List<Thing> { null };
			ride.s = new RideS { path = ride.path, lv = 1, capacity = 100f, stats = stats.Select(S).ToList(), thingSs = new List<SlotItemS>(), buffSs = new List<BuffS>() };
			var meshRoot = new GameObject("meshRoot").transform;
			meshRoot.SetParent(go.transform, false);
			Mesh(meshRoot, name, null);
			Set(ride, "meshRoot", meshRoot);
			go.AddComponent<RideCarNet>();
			ride.body = meshRoot.gameObject.AddComponent<BodyCreature>();
			ride.body.tr = meshRoot;
			Set(ride, "slotItems", new List<SlotItem>());
			Transform camRoot = Child(go.transform, "camRoot", new Vector3(0f, 3f, -8f));
			camRoot.gameObject.SetActive(false);
			var cam = camRoot.gameObject.AddComponent<CamFlightTps>();
			cam.camRoot = camRoot;
			cam.offset = new Vector3(0f, 3f, -8f);
			cam.camTr = Child(camRoot, "camTr", Vector3.zero);
			cam.cam = cam.camTr.gameObject.AddComponent<Camera>();
			var getOut = new GameObject("root_getOut").transform;
			getOut.SetParent(go.transform, false);
			getOut.localPosition = new Vector3(-2f, 0f, 0f);
			Set(ride, "root_getOut", getOut);
			StandIn.RegisterResource(ride.path, ride);
			rides[ride.path] = ride;
			return ride;
		}

		static void Mesh(Transform parent, string name, TestSkinTexMerge merge)
		{
			var r = new GameObject("mesh").AddComponent<MeshRenderer>();
			r.transform.SetParent(parent, false);
			r.sharedMaterials = new[] { new Material((Shader)null) { name = "mat_" + name } };
			if (merge == null) return;
			Set(merge, "roots", new[] { parent });
			Set(merge, "renderers", new List<Renderer> { r });
		}

		internal static StatR R(StatType t, float i, float f = 0f) => new StatR { t = t, i = i, f = f };
		static StatS S(StatR r) => new StatS { t = r.t, i = r.i, m = r.i, c = r.i, l = 1, r = r };

		static void Set(object o, string field, object value)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
				if (t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f) { f.SetValue(o, value); return; }
			throw new MissingFieldException(o.GetType().Name, field);
		}
	}
}

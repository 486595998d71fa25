/*
 * Builds a blank scene with assets under the paths the game loads, then drives it one input line
 * at a time and reports what the game did. The constructor registers materials, textures, effect
 * prefabs and clips with Resources, then builds the sun, a flat ground, the player car with its
 * wheels, light dummies and debris, and the level object whose scripts register themselves in
 * Scripts. Run sets the Input state from a line's items, then runs frames through Host, forcing
 * the car's wheel grounding each frame. Status reads the car script, GameData and scene objects
 * back into one line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The engine's part: the placeholder scene, blank placeholder assets under the paths that the game
/// loads, and frames run with the player's input held.
/// </summary>
public class Scene
{
	/// <summary>
	/// Each name is registered under "Shared/Effects/" as a prefab with a ParticleSystem and a
	/// Renderer, so Status can list it under fx while it plays.
	/// </summary>
	private static readonly string[] cEffects = { "CarDust_Prefab", "CarSmokeTarmac_PS", "CarSmokeDirt_PS", "CarSmokeSnow_PS", "CarSmokeGrass_PS", "ExhaustNitro_PS", "ExhaustShift_PS", "ExhaustNitroOff_PS", "ExhaustThrottleOff_PS", "CollisionSparks_PS", "Fire_PS", "Explosion_PS" };
	/// <summary>
	/// Registered as "Audio/SFX/" + path + "_SFX", the key AudioManager.PlaySFX builds from the
	/// same path.
	/// </summary>
	private static readonly string[] cSounds = { "Vehicles/CarEngineTestTransmission", "Vehicles/Skid", "Vehicles/SkidRough", "Vehicles/NitroStart", "Vehicles/ExhaustFlame", "Vehicles/ExhaustNitroOff", "Effects/Crash1", "Effects/Crash2", "Effects/Crash3", "Effects/CrashGlass", "Effects/Explosion1", "Effects/FireLoop", "Interface/Warning" };
	
	public readonly string car;
	public readonly GameObject carObject;
	public readonly CarScriptMCar carScript;
	public readonly GameObject ground;
	public readonly GameObject level;
	public int frame;
	
	public Scene(string aCar, int aTrack, string aController, int aRallyStage)
	{
		Host.Reset();
		car = aCar;
		Data.controller = aController;
		Data.rallyStage = aRallyStage;
		string tSkybox = "Track" + aTrack;
		
		foreach(string tPath in new[] { "Cars/CarDestroyed_Material", "Cars/CarShadow_Material", "Effects/Skidmarks_Material" })
		{
			Resources.Register("Shared/" + tPath, Blank(tPath));
		}
		foreach(string tPath in new[] { "Cars/" + aCar + "Shadow_Texture", "Effects/ProjectorBlackPixel_Texture", "Skybox/" + tSkybox + "EnvMap_Texture" })
		{
			Resources.Register("Shared/" + tPath, new Texture { name = tPath });
		}
		foreach(string tEffect in cEffects)
		{
			GameObject tPrefab = new GameObject(tEffect);
			tPrefab.AddComponent<ParticleSystem>();
			tPrefab.AddComponent<Renderer>().sharedMaterial = Blank(tEffect);
			Resources.Register("Shared/Effects/" + tEffect, tPrefab);
		}
		// Looks up the car's "Wheel" entry in the shared data. A car name missing from
		// Data.Shared["Car"] throws KeyNotFoundException here, before any object is built.
		string tWheelPrefab = "Wheel" + Data.Shared["Car"].d[aCar].d["Wheel"].s + "_Prefab";
		GameObject tWheel = new GameObject(tWheelPrefab);
		Part(tWheel, "Tyre", Vector3.zero);
		Resources.Register("Shared/Wheels/" + tWheelPrefab, tWheel);
		string tSound = "Vehicles/" + Data.Shared["Car"].d[aCar].d["Sound"].s;
		foreach(string tPath in cSounds.Concat(new[] { tSound + "Engine", tSound + "Idle" }))
		{
			// The clip's name is the text after the first '/', so "Vehicles/Skid" gives "Skid",
			// the name Status prints. A length of 1 second means a one-shot PlaySFX object is
			// destroyed after 1 × (loops + 1) seconds.
			Resources.Register("Audio/SFX/" + tPath + "_SFX", new AudioClip { name = tPath.Substring(tPath.IndexOf('/') + 1), length = 1f });
		}
		
		GameObject tSun = new GameObject("SunLight");
		tSun.AddComponent<Light>().color = new Color(1f, 0.95f, 0.85f, 1f);
		tSun.transform.localRotation = Quaternion.Euler(50, 30, 0);
		
		ground = new GameObject("Ground");
		Mesh tGroundMesh = new Mesh();
		// A 2000 by 2000 square at height 0, centred on the origin.
		tGroundMesh.vertices = new[] { new Vector3(-1000, 0, -1000), new Vector3(1000, 0, -1000), new Vector3(-1000, 0, 1000), new Vector3(1000, 0, 1000) };
		// Two triangles that share the edge from vertex 2 to vertex 1, covering the whole square.
		tGroundMesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
		ground.AddComponent<MeshFilter>().mesh = tGroundMesh;
		ground.AddComponent<MeshRenderer>().sharedMaterial = Blank("GreenStreet_Material");
		MeshCollider tGroundCollider = ground.AddComponent<MeshCollider>();
		tGroundCollider.sharedMesh = tGroundMesh;
		tGroundCollider.material = new PhysicMaterial();
		// Runs last, once the renderer, material and mesh it writes to are in place.
		SetGround("GreenStreet_Material", 0.5f);
		
		carObject = new GameObject("PlayerCar");
		carObject.AddComponent<Rigidbody>().mass = 250f;
		// Sets the body's bounds by hand, because a blank mesh has none. Here the half-sizes are
		// 1, 0.7 and 2.
		Part(carObject, aCar, new Vector3(0, 0.4f, 0)).renderer.bounds.extents = new Vector3(1f, 0.7f, 2f);
		foreach(string tSide in new[] { "LF", "LB", "RF", "RB" })
		{
			// The two letters pick the corner. For example, "RB" gives right (x 0.8) and back (z
			// −1.3), so that wheel sits at (0.8, 0.3, −1.3).
			Part(carObject, aCar + "Wheel_" + tSide, new Vector3(tSide[0] == 'L' ? -0.8f : 0.8f, 0.3f, tSide[1] == 'F' ? 1.3f : -1.3f));
		}
		new GameObject(aCar + "Nitro1_Dummy").transform.parent = carObject.transform;
		foreach(string tLight in new[] { "FrontLight1", "FrontLight2", "RearLight1", "RearLight2", "BrakeLight1", "BrakeLight2" })
		{
			GameObject tDummy = new GameObject(aCar + tLight + "_Dummy");
			tDummy.transform.parent = carObject.transform;
			// Status's Shown finds the dummy by name and checks this child Light's enabled flag.
			new GameObject("Light").AddComponent<Light>().transform.parent = tDummy.transform;
		}
		Part(carObject, aCar + "Debris0", new Vector3(0, 0.8f, 1f));
		Part(carObject, aCar + "Debris1", new Vector3(0, 0.8f, -1f));
		carScript = carObject.AddComponent<CarScriptMCar>();
		// These fields are assigned before any frame runs, so the script's per-frame code only
		// runs once they are set.
		carScript.car = aCar;
		carScript.track = aTrack;
		carScript.skybox = tSkybox;
		Part(null, aCar + "_Destroyed", new Vector3(0, -10, 0));
		
		level = new GameObject("Level");
		level.AddComponent<LevelScript>();
		level.AddComponent<AudioManager>();
		level.AddComponent<InterfaceScript>();
		level.AddComponent<MedalsManager>();
		CheckpointManager tCheckpoints = level.AddComponent<CheckpointManager>();
		tCheckpoints.track = ground;
		tCheckpoints.checkpoint = new GameObject("Checkpoint").transform;
	}
	
	/// <summary>
	/// Each call makes a new material. Renaming one, as SetGround does, leaves every other part
	/// unchanged.
	/// </summary>
	private static Material Blank(string aName)
	{
		return new Material(Shader.Find("Diffuse")) { name = aName };
	}
	
	/// <summary>
	/// A blank mesh object, under aParent at that local position.
	/// </summary>
	private static GameObject Part(GameObject aParent, string aName, Vector3 aPosition)
	{
		GameObject tPart = new GameObject(aName);
		tPart.AddComponent<MeshFilter>();
		tPart.AddComponent<MeshRenderer>().sharedMaterial = Blank(aName + "_Material");
		if(aParent != null)
		{
			tPart.transform.parent = aParent.transform;
		}
		tPart.transform.localPosition = aPosition;
		return tPart;
	}
	
	/// <summary>
	/// The ground's material name and the texture u of all its vertices.
	/// </summary>
	public void SetGround(string aMaterial, float aU)
	{
		ground.renderer.sharedMaterial.name = aMaterial;
		// All four vertices get the same uv (aU, 0.5), so every point on the ground samples the
		// same u.
		ground.GetComponent<MeshFilter>().mesh.uv = Enumerable.Repeat(new Vector2(aU, 0.5f), 4).ToArray();
	}
	
	/// <summary>
	/// Runs one input line, "frames [item ...]", with the items held for those frames. Returns the items
	/// that it could not read, else "".
	/// </summary>
	public string Run(string aLine)
	{
		string[] tParts = aLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		int tFrames;
		if(tParts.Length == 0 || !int.TryParse(tParts[0], out tFrames))
		{
			// A line whose first word is not an integer does nothing and is returned whole, as not
			// understood.
			return aLine;
		}
		List<string> tWrong = new List<string>();
		List<Touch> tTouches = new List<Touch>();
		bool tAir = false;
		Collision tHit = null;
		// Keys and tilt are cleared for every line, so an item is held only for the frames of its
		// own line.
		Input.keys.Clear();
		Input.acceleration = Vector3.zero;
		foreach(string tItem in tParts.Skip(1))
		{
			// Text after the first ':' is split on ','. For example, "touch:0.9,0.2" gives ["0.9",
			// "0.2"], and an item with no ':' gets no arguments.
			string[] tArgs = tItem.Contains(':') ? tItem.Substring(tItem.IndexOf(':') + 1).Split(',') : new string[0];
			try
			{
				switch(tItem.Split(':')[0])
				{
					// Fractions become pixels, which CarTouchInput divides back. For example,
					// 0.9,0.2 lands on the right half, low, with x at or above 0.75, so it gives
					// throttle.
					case "touch": tTouches.Add(new Touch { position = new Vector2(Number(tArgs[0]) * Screen.width, Number(tArgs[1]) * Screen.height) }); break;
					case "tilt": Input.acceleration = new Vector3(Number(tArgs[0]), 0, 0); break;
					case "air": tAir = true; break;
					case "ground": SetGround(tArgs[0], Number(tArgs[1])); break;
					// The collision is sent on the first frame only. With 0 frames it is dropped.
					case "hit": tHit = new Collision { collider = ground.GetComponent<MeshCollider>(), relativeVelocity = new Vector3(0, 0, Number(tArgs[0])), contacts = new[] { new ContactPoint { point = carObject.transform.position } } }; break;
					case "flip":
						carObject.transform.rotation = carObject.transform.rotation * Quaternion.Euler(0, 0, 180);
						carObject.rigidbody.velocity = Vector3.zero;
						break;
					case "finish": Scripts.levelScript.levelState = LevelScript.gameState.FINISHED; break;
					case "call":
						// Takes the first public method whose name and parameter count match. If
						// none match, First throws and the item is reported.
						MethodInfo tMethod = typeof(CarScriptMCar).GetMethods().First(tFound => tFound.Name == tArgs[0] && tFound.GetParameters().Length == tArgs.Length - 1);
						// Each argument is converted to its parameter's type with invariant
						// culture. A void method gives null, so nothing is printed.
						object tResult = tMethod.Invoke(carScript, tMethod.GetParameters().Select((tParameter, i) => Convert.ChangeType(tArgs[i + 1], tParameter.ParameterType, CultureInfo.InvariantCulture)).ToArray());
						if(tResult != null)
						{
							Console.WriteLine(tArgs[0] + " returned " + Convert.ToString(tResult, CultureInfo.InvariantCulture));
						}
						break;
					case "data":
						FieldInfo tField = typeof(Data).GetField(tArgs[0]);
						tField.SetValue(null, Convert.ChangeType(tArgs[1], tField.FieldType, CultureInfo.InvariantCulture));
						break;
					// Any other item must be a KeyCode name such as "UpArrow". Missing arguments,
					// parse failures and exceptions thrown by an invoked method all land in the
					// catch below. Items before the failing one have already taken effect.
					default: Input.keys.Add(Enum.Parse<KeyCode>(tItem)); break;
				}
			}
			catch(Exception)
			{
				tWrong.Add(tItem);
			}
		}
		Input.touches = tTouches.ToArray();
		
		// With 0 or fewer frames, no frame runs, but the items above have still been applied.
		for(int i = 0; i < tFrames; i++)
		{
			// A car on its roof lies still on the ground, its wheels in the air.
			bool tOnRoof = Vector3.Dot(carObject.transform.up, Vector3.up) < 0;
			// Any tilt past 90° from upright counts as on the roof, since the dot product of the
			// car's up and world up goes negative.
			carObject.rigidbody.isKinematic = tOnRoof;
			// Looks up the WheelColliders under the car again on every frame, so wheels that
			// appear later are also covered.
			foreach(WheelCollider tWheel in carObject.GetComponentsInChildren<WheelCollider>())
			{
				tWheel.isGrounded = !tAir && !tOnRoof;
			}
			if(tHit != null)
			{
				carObject.SendMessage("OnCollisionEnter", tHit);
				tHit = null;
			}
			Host.RunFrame();
			frame++;
		}
		return string.Join(" ", tWrong);
	}
	
	private static float Number(string aText)
	{
		// Invariant culture makes "0.5" read the same under any locale. Bad text throws, and Run
		// reports that item.
		return float.Parse(aText, CultureInfo.InvariantCulture);
	}
	
	/// <summary>
	/// One line of what the game did, as "name=value" fields.
	/// </summary>
	public string Status()
	{
		// The warning text is searched for under the level object, where InterfaceScript's panel
		// creates it.
		GameObject tWarning = GenericFunctionsScript.FindChild(level, "NitroWarningText");
		// Trailing commas are trimmed below. For example, drifting and boosting print as
		// "car=drifting,boosting", and no flags prints "-".
		string tFlags = (carScript.pCarDrifting ? "drifting," : "") + (carScript.pCarBoosting ? "boosting," : "") + (carScript.pCarDestroyed ? "destroyed," : "");
		return string.Join(" ", new[]
		{
			"frame=" + frame,
			"state=" + Scripts.levelScript.levelState,
			"controller=" + carScript.controller.GetType().Name,
			"gear=" + carScript.CurrentGear,
			"rpm=" + carScript.EngineRPM.ToString("F0", CultureInfo.InvariantCulture),
			"speed=" + GameData.carSpeed.ToString("F1", CultureInfo.InvariantCulture),
			"motor=" + carScript.RearLeftWheelCollider.motorTorque.ToString("F1", CultureInfo.InvariantCulture),
			"brake=" + carScript.FrontLeftWheelCollider.brakeTorque + "/" + carScript.RearLeftWheelCollider.brakeTorque,
			"steer=" + carScript.FrontLeftWheelCollider.steerAngle.ToString("F2", CultureInfo.InvariantCulture),
			"nitro=" + GameData.nitroPercentage.ToString("F2", CultureInfo.InvariantCulture) + "/" + carScript.nitroState,
			"drift=" + GameData.driftPercentage.ToString("F2", CultureInfo.InvariantCulture),
			"ground=" + carScript.pCarGroundType,
			"car=" + (tFlags.Length > 0 ? tFlags.TrimEnd(',') : "-"),
			"lights=" + Shown(car + "FrontLight1_Dummy"),
			"brakelights=" + Shown(car + "BrakeLight1_Dummy"),
			"shader=" + carScript.pCarModel.renderer.material.shader.name,
			"skidmarks=" + SkidMarks(),
			"hud=\"" + GameObject.Find("PickUpText").GetComponent<TextMesh>().text + "\"" + (tWarning.activeSelf ? "+WARNING" : ""),
			"medals=" + GameData.medalProgression["Medal6"].i + "/" + GameData.medalProgression["Medal7"].i + "/" + GameData.medalProgression["Medal8"].i,
			"sounds=" + Names(UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(tSource => tSource.isPlaying && !tSource.mute && tSource.volume > 0).Select(tSource => tSource.clip.name)),
			"fx=" + Names(UnityEngine.Object.FindObjectsOfType<ParticleSystem>().Where(tSystem => tSystem.isPlaying && tSystem.enableEmission).Select(tSystem => tSystem.name.Replace("(Clone)", ""))),
			"pos=" + carObject.transform.position.ToString().Replace(" ", "")
		});
	}
	
	/// <summary>
	/// The skid mark quads laid, over all the wheels' strips.
	/// </summary>
	public int SkidMarks()
	{
		// Each joined section adds six triangle indices in Skidmarks.LateUpdate, so dividing by 6
		// counts quads. The count reflects each mesh as of its last rebuild.
		return UnityEngine.Object.FindObjectsOfType<Skidmarks>().Sum(tMarks => tMarks.GetComponent<MeshFilter>().mesh.triangles.Length / 6);
	}
	
	private string Shown(string aDummy)
	{
		GameObject tDummy = GenericFunctionsScript.FindChild(carObject, aDummy);
		// A missing dummy reads "off". Otherwise both the dummy being active and its child Light
		// being enabled are needed for "on".
		return tDummy != null && tDummy.activeSelf && tDummy.GetComponentInChildren<Light>().enabled ? "on" : "off";
	}
	
	private static string Names(IEnumerable<string> aNames)
	{
		// Duplicate names are listed once, and an empty list prints "-", so the field is never
		// blank.
		string tNames = string.Join(",", aNames.Distinct());
		return tNames.Length > 0 ? tNames : "-";
	}
}

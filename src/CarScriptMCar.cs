/*
 * Runs a player car in a Unity race. Initialize reads the car's settings from Data.Shared and
 * builds the wheel colliders, visual wheels, ground particles, skid marks, lights, exhaust
 * effects, a projected shadow and an input controller; Update needs all of these, so Initialize
 * has to run before it. Each frame Update copies the controller's input, shifts gears and turns
 * engine RPM into motor torque, braking, steering, drift side forces and nitro thrust. Sound,
 * lights, particles and skid marks follow that same state, while FixedUpdate only caps speed.
 * GameData.nitroPercentage is shared by LimitVelocity, the exhaust flames and UpdateNitroState,
 * and holding nitro at its peak walks nitroState through its warnings until DestroyCar wrecks the
 * car.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarScriptMCar : MonoBehaviour 
{
	//EXTERNAL INFORMATION
	public string car;
	/// <summary>
	/// Picks the shadow lightness in Initialize; each of the values 1 to 9 has its own lightness,
	/// and any other value leaves the CharacterShadow default.
	/// </summary>
	public int track;
	public string skybox;
	public WheelCollider FrontLeftWheelCollider;
	public WheelCollider FrontRightWheelCollider;
	public WheelCollider RearLeftWheelCollider;
	public WheelCollider RearRightWheelCollider;
	/// <summary>
	/// Initialize replaces this with the car's WheelColliderRadius before the colliders are built.
	/// It also sets the height of the visual wheels and lowers skid-mark points to the ground.
	/// </summary>
	private float pWheelColliderRadius = 0.3f;
	private GameObject pWheelLB;
	private GameObject pWheelLF;
	private GameObject pWheelRB;
	private GameObject pWheelRF;
	/// <summary>
	/// CurrentStreetMaterial sets this every frame to Tarmac, Dirt, Sand, Grass, Snow or None. It
	/// picks the skid sound source, the ground particle effect and the skid-mark surface.
	/// </summary>
	public string pCarGroundType = "None";
	public bool pCarOnGround;
	public bool pCarDrivingForward;
	public bool pCarDrifting;
	public bool pCarBoosting;
	public bool pCarDestroyed;
	public GameObject pCarModel;
	/// <summary>
	/// Seconds spent slow and tilted; once it passes 1, UpsideDownCheck resets the car.
	/// </summary>
	public float pUpsideDownTime;
	/// <summary>
	/// Seconds spent nearly motionless; once it reaches 1, GetStuckCheck resets the car.
	/// </summary>
	public float pGetStuckDownTime;
	/// <summary>
	/// Seconds of boosting, summed across all nitro flames. If it is above 2 when boosting stops,
	/// the nitro-off flames fire.
	/// </summary>
	public float pNitroTime;
	/// <summary>
	/// Seconds with throttle at 0.1 or more. It is cleared only when the throttle-off flames fire,
	/// so shorter presses add up.
	/// </summary>
	public float pFullThrottleTime;
	/// <summary>
	/// Steering scale. It is 1 at standstill and falls to 0.15 at speed 382.5 and above.
	/// </summary>
	public float pTurnPercentage;
	
	//ENGINE
	public float[] EngineTorqueTable = new float[11]{0.5f, 0.6f, 6.7f, 0.6f, 0.5f, 0.4f, 0.3f, 0.2f, 0.1f, 0.006f, 0.0f};
	/// <summary>
	/// These are defaults. Initialize replaces this array, the torque table above it and FinalDrive
	/// with the car's CarEngineSetting values. CurrentGear indexes this array, so it stays within 0
	/// to GearRatio.Length - 1.
	/// </summary>
	public float[] GearRatio = new float[6]{4.31f, 2.71f, 1.88f, 1.41f, 1.13f, 1};
	public float FinalDrive = 1;
	public int CurrentGear = 0;
	/// <summary>
	/// Position at the last physics step or medal update; UpdateCarMedals measures drift and nitro
	/// distance from it.
	/// </summary>
	private Vector3 pOldPosition = new Vector3();
	
	public float EngineTorque = 160;
	public float MaxEngineRPM = 2000;
	public float MinEngineRPM = 1250;
	public float EngineNitroTorque;
	public float EngineRPM;
	private float pOldSpeed;
	
	public float DriftMultiplier = 1.0f;
	public float BoostTimeMultiplier = 1.0f;
	/// <summary>
	/// Distances driven on the ground while drifting or boosting. Each is reported and cleared when
	/// its drift or boost ends.
	/// </summary>
	private float pDriftDistance = 0f;
	private float pNitroDistance = 0f;
	 
	public float SteerMultiplier = 1.0f;
	
	public float MaxVelocity = 30.0f;
	/// <summary>
	/// Must stay the square of MaxVelocity, and likewise for the nitro pair below. Initialize
	/// recomputes both from the loaded limits, and LimitVelocity compares squared speed against
	/// them.
	/// </summary>
	public float sqrMaxVelocity = 900.0f;
	public float MaxNitroVelocity = 35.0f;
	public float sqrMaxNitroVelocity = 1225.0f;
	
	//NITRO
	public nitroStateENUM nitroState = nitroStateENUM.NORMAL;
	/// <summary>
	/// Warning beeps counted across the WARNING, CRITICAL and TERMINAL states; reaching 16 wrecks
	/// the car. Update clears the count and the timer whenever the car isn't boosting.
	/// </summary>
	public int pNitroWarningBeepAmount = 0;
	public float pNitroWarningBeepTime = 0.0f;
	/// <summary>
	/// One entry per nitro dummy found, up to three. pNitroFlames and the three exhaust lists get
	/// one effect per dummy, in the same order.
	/// </summary>
	private List<GameObject> pNitroDummies = new List<GameObject>();
	private List<GameObject> pNitroFlames = new List<GameObject>();
	private GameObject tNitroDummy1;
	//LIGHTS
	private List<GameObject> frontLights;
	private List<GameObject> rearLights;
	private List<GameObject> brakeLights;
	/// <summary>
	/// Holds the first Light under each front, rear and brake light dummy, collected in BuildLights
	/// for ToggleLights.
	/// </summary>
	private List<Light> lights = new List<Light>();
	//DESTROYED
	private Material tDestroyedMaterial;
	//PARTICLES
	private GameObject pCarSmoke;
	private GameObject pCarDust;
	private GameObject pCarDirt;
	private GameObject pCarSnow;
	private GameObject pCarGrass;
	/// <summary>
	/// Four skid-mark strips, one per wheel: index 0 left rear, 1 right rear, 2 left front, 3 right
	/// front.
	/// </summary>
	private GameObject[] pSkidMarkObject;
	private Skidmarks[] pSkidMarkScript;
	/// <summary>
	/// Last segment index returned by each strip's AddSkidMark; -1 makes the next mark start a new
	/// strip.
	/// </summary>
	private int[] pSkidMarkLastIndex;
	
	//SOUNDS
	private float pCurrentVolume = 1.0f;
	/// <summary>
	/// 2 while drifting and 0 otherwise; UpdateSound routes it to the tarmac or the offroad skid
	/// source.
	/// </summary>
	private float tSkidVolume;
	private float tSkidDirtVolume;
	private AudioSource tEngineLoop;
	private AudioSource tEngineIdle;
	private AudioSource tEngineTransmission;
	private AudioSource tSkidTarmac;
	private AudioSource tSkidOffroad;
	
	/// <summary>
	/// Set by AddController; Update copies its four inputs every frame.
	/// </summary>
	public CarController controller;
	public float horizontalInput;
	public float verticalInput;
	public float driftInput;
	public float nitroInput;
	
	private bool shadowCaster = true;
	private GameObject shadowBlob;
	/// <summary>
	/// Layer mask for the ground raycast; 1 selects the Default layer only.
	/// </summary>
	public LayerMask streetLayerMask = 1;
	
	/// <summary>
	/// Shift, nitro-off and throttle-off exhaust effects, one per nitro dummy. BuildNitroEffects
	/// creates them stopped, and they are replayed on events.
	/// </summary>
	private List<GameObject> exhaustShifts = new List<GameObject>();
	private List<GameObject> exhaustNitroOffs = new List<GameObject>();
	private List<GameObject> exhaustThrottleOffs = new List<GameObject>();
	private GameObject partCollisionSparks;
	
	/// <summary>
	/// Registers this car globally and moves the rigidbody's centre of mass by the negated height
	/// of the car model child, plus 0.25 forward. For example, a model at local y 0.4 shifts it by
	/// (0, -0.4, 0.25). The child named after car must already exist, so car has to be set before
	/// Start runs.
	/// </summary>
	void Start()
	{
		Scripts.carScriptMCar = this;
		
		Vector3 vOffset = gameObject.transform.FindChild(car).gameObject.transform.localPosition;
		float vYDiff = -vOffset.y;
		
		rigidbody.centerOfMass += new Vector3(0, vYDiff, 0.25f);
		
		rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
	}
	
	/// <summary>
	/// The build order matters. BuildWheels finds the colliders by the names BuildWheelColliders
	/// gives them. The nitro dummies must be collected before BuildNitroEffects uses them.
	/// BuildWheelParticles tints only the particle systems that exist when it runs, and the exhaust
	/// effects are created after it. AddController comes last, so Update has an input source from
	/// its first frame.
	/// </summary>
	public void Initialize()
	{
		string tSound = Data.Shared["Car"].d[car].d["Sound"].s;
		
		//I do it like this instead,
		//so that the specific car AudioSource
		// is on top of the component queue
		gameObject.AddComponent<AudioSource>().clip = (AudioClip)Resources.Load("Audio/SFX/Vehicles/" + tSound + "Engine_SFX");
		gameObject.AddComponent<AudioSource>().clip = (AudioClip)Resources.Load("Audio/SFX/Vehicles/" + tSound + "Idle_SFX");
		gameObject.AddComponent<AudioSource>().clip = (AudioClip)Resources.Load("Audio/SFX/Vehicles/CarEngineTestTransmission_SFX");
		gameObject.AddComponent<AudioSource>().clip = (AudioClip)Resources.Load("Audio/SFX/Vehicles/Skid_SFX");
		gameObject.AddComponent<AudioSource>().clip = (AudioClip)Resources.Load("Audio/SFX/Vehicles/SkidRough_SFX");
		
		// Indices 0 to 4 follow the order of the AddComponent calls above: engine loop, idle,
		// transmission, tarmac skid, offroad skid. All five start silent and looping, and
		// UpdateSound sets their volumes each frame. In Unity a lower priority number marks a more
		// important source.
		tEngineLoop = this.GetComponents<AudioSource>()[0];
		tEngineLoop.volume = 0f;
		tEngineLoop.loop = true;
		tEngineLoop.priority = 2;
		tEngineLoop.Play();
		
		tEngineIdle = this.GetComponents<AudioSource>()[1];
		tEngineIdle.volume = 0f;
		tEngineIdle.loop = true;
		tEngineIdle.priority = 1;
		tEngineIdle.Play();
		
		tEngineTransmission = this.GetComponents<AudioSource>()[2];
		tEngineTransmission.volume = 0f;
		tEngineTransmission.loop = true;
		tEngineTransmission.priority = 5;
		tEngineTransmission.Play();
		
		tSkidTarmac = this.GetComponents<AudioSource>()[3];
		tSkidTarmac.volume = 0f;
		tSkidTarmac.loop = true;
		tSkidTarmac.priority = 2;
		tSkidTarmac.Play();
		
		tSkidOffroad = this.GetComponents<AudioSource>()[4];
		tSkidOffroad.volume = 0f;
		tSkidOffroad.loop = true;
		tSkidOffroad.priority = 2;
		tSkidOffroad.Play();
		
		// Must be read before BuildWheelColliders, which sizes every collider and sets the height
		// of each model wheel from it.
		pWheelColliderRadius = Data.Shared["Car"].d[car].d["WheelColliderRadius"].f;
		
		BuildWheelColliders(car);
		BuildWheels(car);
		BuildWheelParticles();
		pCarModel = gameObject.transform.FindChild(car).gameObject;
		tNitroDummy1 = gameObject.transform.FindChild(car + "Nitro1_Dummy").gameObject;
		// Nitro dummies are searched scene-wide by name with suffixes 1 to 3, and missing ones are
		// skipped, so a car can have zero to three exhausts.
		for(int i = 1; i < 4; i++)
		{
			GameObject tNitroDummy = GameObject.Find(car + "Nitro" + i + "_Dummy");
			if (tNitroDummy != null)
			{
				pNitroDummies.Add(tNitroDummy);
			}
		}
		BuildLights();
		BuildNitroEffects();
		tDestroyedMaterial = Loader.LoadMaterial("Shared", "Cars/CarDestroyed_Material");

		
		EngineTorque = Data.Shared["CarEngineSetting"].d[car].d["Torque"].f;
		EngineNitroTorque = Data.Shared["CarEngineSetting"].d[car].d["NitroTorque"].f;
		
		// The loaded torque table and gear ratios replace the defaults entirely, so their lengths
		// come from the data. Update indexes the torque table at up to 10 and divides by the gear
		// count.
		List<DicEntry> tempEngineTorqueTable = Data.Shared["CarEngineSetting"].d[car].d["TorqueTable"].l;
		EngineTorqueTable = new float[tempEngineTorqueTable.Count];
		for(int i = 0; i < tempEngineTorqueTable.Count; i++)
		{
			EngineTorqueTable[i] = tempEngineTorqueTable[i].f;
		}
		
		List<DicEntry> tempGearRatio = Data.Shared["CarEngineSetting"].d[car].d["GearRatio"].l;
		GearRatio = new float[tempGearRatio.Count];
		for(int i = 0; i < tempGearRatio.Count; i++)
		{
			GearRatio[i] = tempGearRatio[i].f;
		}
		
		FinalDrive = Data.Shared["CarEngineSetting"].d[car].d["FinalDrive"].f;
		MaxEngineRPM = Data.Shared["CarEngineSetting"].d[car].d["MaxRPM"].f;
		MinEngineRPM = Data.Shared["CarEngineSetting"].d[car].d["MinRPM"].f;
		SteerMultiplier = Data.Shared["Car"].d[car].d["SteerMultiplier"].f;
		DriftMultiplier = Data.Shared["Car"].d[car].d["DriftMultiplier"].f;
		BoostTimeMultiplier = Data.Shared["Car"].d[car].d["BoostTimeMultiplier"].f;
		MaxVelocity = Data.Shared["Car"].d[car].d["MaxVelocity"].f;
		sqrMaxVelocity = MaxVelocity * MaxVelocity;
		MaxNitroVelocity = Data.Shared["Car"].d[car].d["MaxNitroVelocity"].f;
		sqrMaxNitroVelocity = MaxNitroVelocity * MaxNitroVelocity;
		// Clearing the nitro state, beep count and shared percentage means no warning progress or
		// boost carries over into this run.
		nitroState = nitroStateENUM.NORMAL;
		pNitroWarningBeepAmount = 0;
		pNitroWarningBeepTime = 0f;
		pNitroTime = 0f;
		GameData.nitroPercentage = 0f;
		
		shadowBlob = new GameObject("ShadowBlob");
		shadowBlob.transform.parent = gameObject.transform;
		// A 90 degree turn about x points the projector straight down at the ground.
		shadowBlob.transform.Rotate(90, 0, 0);
		
		Material tShadowMaterial = Loader.LoadMaterial("Shared", "Cars/CarShadow_Material");
		tShadowMaterial.SetTexture("_ShadowTex", Loader.LoadTexture("Shared", "Cars/" + car + "Shadow_Texture"));
		tShadowMaterial.SetColor("_Color", new Color(1,1,1,0.78f));
		Projector tProjector = shadowBlob.AddComponent<Projector>();
		tProjector.material = tShadowMaterial;
		tProjector.orthographic = true;
		tProjector.aspectRatio = 1;
		// -2 has every bit set except bit 0, so the projector ignores every layer except Default.
		tProjector.ignoreLayers = -2;
		
		// Per-car placement and size of the shadow blob. A car not listed keeps the aspect ratio
		// of 1 and the 0.78 alpha set above.
		switch(car)
		{
		case "Mule": 
			shadowBlob.transform.localPosition = new Vector3(-0.02f, 3, 0.2f);
			tProjector.aspectRatio = 0.96f;
			tProjector.orthographicSize = 4.0f;
			tShadowMaterial.SetColor("_Color", new Color(1,1,1,0.88f));
			break;
			
		case "Bullet350": 
			shadowBlob.transform.localPosition = new Vector3(0, 2.5f, 0.35f);
			tProjector.aspectRatio = 0.95f;
			tProjector.orthographicSize = 3f;
			tShadowMaterial.SetColor("_Color", new Color(1,1,1,0.88f));
			break;
			
		case "Giant": 
			shadowBlob.transform.localPosition = new Vector3(0.05f, 2.5f, 0.2f);
			tProjector.orthographicSize = 3.5f;
			tShadowMaterial.SetColor("_Color", new Color(1,1,1,0.88f));
			break;
			
		case "Miyamoto": 
			shadowBlob.transform.localPosition = new Vector3(0, 2.5f, -0.1f);
			tProjector.orthographicSize = 3f;
			tShadowMaterial.SetColor("_Color", new Color(1,1,1,0.88f));
			break;
			
		case "Rhino": 
			shadowBlob.transform.localPosition = new Vector3(0, 2.5f, 0f);
			tProjector.orthographicSize = 3.7f;
			tShadowMaterial.SetColor("_Color", new Color(1,1,1,1f));
			break;
			
		case "Macari": 
			shadowBlob.transform.localPosition = new Vector3(0.02f, 2.5f, 0.37f);
			tProjector.orthographicSize = 3.2f;
			tShadowMaterial.SetColor("_Color", new Color(1,1,1,0.88f));
			break;

		case "Vulcan": 
			shadowBlob.transform.localPosition = new Vector3(0.025f, 2.5f, 0.3f);
			tProjector.orthographicSize = 3.3f;
			tShadowMaterial.SetColor("_Color", new Color(1,1,1,0.88f));
			break;
			
		case "Evader": 
			shadowBlob.transform.localPosition = new Vector3(0f, 2.5f, 0.12f);
			tProjector.orthographicSize = 2.6f;
			tShadowMaterial.SetColor("_Color", new Color(1,1,1,0.88f));
			break;
			
		case "Chisai": 
			shadowBlob.transform.localPosition = new Vector3(0f, 2.5f, 0.5f);
			tProjector.orthographicSize = 3.1f;
			tShadowMaterial.SetColor("_Color", new Color(1,1,1,0.88f));
			break;
		}

		if(shadowCaster)
		{
			// A second, dynamic shadow sits 2.5 units above the car and takes its radius from the
			// car model.
			GameObject shadowCast = new GameObject("ShadowProjector");
			shadowCast.transform.parent = gameObject.transform;
			shadowCast.transform.localPosition = new Vector3(0, 2.5f, 0);
			
			CharacterShadow shadowCaster = shadowCast.AddComponent<CharacterShadow>();
			shadowCaster.target = gameObject; 
			shadowCaster.targetForRadius = gameObject.transform.Find(car).gameObject;
			shadowCaster.fadeoutTexture = Loader.LoadTexture("Shared", "Effects/ProjectorBlackPixel_Texture");
			shadowCaster.textureSize = 128;
			// Track numbers not listed leave lightness at the component's own default.
			switch(track)
			{
				case 1: shadowCaster.lightness = 0.55f; break; //Green
				case 2: shadowCaster.lightness = 0.775f; break; //Desert
				case 3: shadowCaster.lightness = 0.7f; break; //Canyon
				case 4: shadowCaster.lightness = 0.8f; break; //Snow
				case 5: shadowCaster.lightness = 0.85f; break; //NightCity
				case 6: shadowCaster.lightness = 0.9f; break; //Beach
				case 7: shadowCaster.lightness = 0.79f; break;//Swamp
				case 8: shadowCaster.lightness = 0.98f; break; //SnowNight
				case 9: shadowCaster.lightness = 0.78f; break;//Desert Night
			}
			
			// Add a component that track's the sun's position
			ShadowCastPosition shadowCastPosition = shadowCast.AddComponent<ShadowCastPosition>();
			shadowCastPosition.lightTransform = GameObject.Find("SunLight").transform;
		}

		// Seeds GetStuckCheck so that its first comparison isn't made against the world origin.
		previousPosition = gameObject.transform.position;
		AddController();
	}
	
	/// <summary>
	/// Maps RPM, speed and gear onto the pitch and volume of the looping sources. Worked at speed
	/// 20: the engine loop plays at pCurrentVolume × 1 × 0.35, the transmission at 0.42 and the
	/// idle at 1 − 0.5 = 0.5. From speed 40 up the idle is silent.
	/// </summary>
	private void UpdateSound()
	{
		if(Data.muteAllSound || pCarDestroyed)
		{
			tEngineLoop.volume = 0.0f;
			tEngineTransmission.volume = 0.0f;
			tEngineIdle.volume = 0.0f;
			tSkidTarmac.volume = 0.0f;
			tSkidOffroad.volume = 0.0f;
			return;
		}
		
		if(verticalInput > 0)
		{
			// Each frame pCurrentVolume moves 1% of the way toward 1 under throttle, and toward
			// 0.5 otherwise.
			pCurrentVolume = Mathf.Lerp(pCurrentVolume, 1.0f, 0.01f);
		}
		else
		{
			pCurrentVolume = Mathf.Lerp(pCurrentVolume, 0.5f, 0.01f);
		}
		
		// At EngineRPM equal to MaxEngineRPM the pitch is (1 + 0.1) × 1.6 = 1.76. The cap of 5
		// only applies once |EngineRPM| passes about 3.02 times MaxEngineRPM.
		tEngineLoop.pitch = (Mathf.Abs(EngineRPM / MaxEngineRPM) + 0.10f) * 1.6f;
		
		if (tEngineLoop.pitch > 5f)
		{
			tEngineLoop.pitch = 5f;
		}
		
		tEngineLoop.volume = pCurrentVolume * (Mathf.Min(1.0f, GameData.carSpeed / 10)) * 0.35f;
		
		tEngineTransmission.volume = 0.7f * (Mathf.Min(1.0f, GameData.carSpeed / 10)) * 0.6f;
		// speed / 600 is capped at 1, so the pitch runs from 0.5 up to 2.5, plus 0.01 per gear.
		tEngineTransmission.pitch = (Mathf.Min(1.0f, GameData.carSpeed / 600f) * 2f) + (CurrentGear*0.01f) + 0.5f;
		tEngineIdle.volume = 1 - Mathf.Min(1.0f, GameData.carSpeed/40f);
		
		// This is an exact match on Tarmac; Dirt, Sand, Grass, Snow and None all use the offroad
		// source.
		if (pCarGroundType == "Tarmac")
		{
			tSkidTarmac.volume = tSkidVolume;
			tSkidOffroad.volume = 0;
		}
		else
		{
			tSkidTarmac.volume = 0;
			tSkidOffroad.volume = tSkidVolume;
		}
		
		pOldSpeed = GameData.carSpeed;
		
	}
	
	/// <summary>
	/// Contacts with colliders whose names contain the car name are ignored. The force measure is
	/// the difference of the squared speeds. At own speed 15 and relative speed 5 it is |225 − 25|
	/// = 200, which plays the crash sound and sparks but not the glass sound, which needs more than
	/// 500.
	/// </summary>
	void OnCollisionEnter(Collision collision)
	{
		if(collision.collider.name.Contains(car))
		{
			return;
		}
		
		float tCollisionForce = Mathf.Abs(rigidbody.velocity.sqrMagnitude - collision.relativeVelocity.sqrMagnitude);
		if(tCollisionForce > 100f)
		{
			// Random.Range with int bounds excludes the upper bound, so this picks Crash1 to
			// Crash3.
			Scripts.audioManager.PlaySFX("Effects/Crash" + Random.Range(1, 4));

			Vector3 tContact = collision.contacts[0].point;
			// The sparks effect is loaded on the first hard hit; later hits move and replay the
			// same object.
			if(!partCollisionSparks)
			{
				partCollisionSparks = Loader.LoadGameObject("Shared", "Effects/CollisionSparks_PS");
			}
			partCollisionSparks.transform.position = tContact;
			partCollisionSparks.PlayInChildren();
		}

		if(tCollisionForce > 500f)
		{
			Scripts.audioManager.PlaySFX("Effects/CrashGlass");
		}
	}
	
	void FixedUpdate()
	{
		// Once the car is wrecked the speed cap no longer applies, so the body can be thrown
		// freely.
		if(pCarDestroyed) return;
		
		LimitVelocity();
		
		// Recorded each physics step and after each UpdateCarMedals, which measures distance from
		// this to the current position.
		pOldPosition = transform.position;
	}
	
	/// <summary>
	/// UpdateNitroState can call DestroyCar, so the destroyed flag is checked again before anything
	/// touches the removed wheel colliders. UpdateSound, UpdateExhaustEffects and UpdateBrakeLights
	/// run before the controller values are copied, so they see the previous frame's input. Only
	/// the RACE state reaches the torque, braking, drift, nitro and steering code at the end.
	/// </summary>
	void Update()
	{
		if(pCarDestroyed) return;
		
		UpdateSound();
		UpdateExhaustEffects();
		
		UpdateNitroState();
		
		if(pCarDestroyed) return;
		
		UpdateCarMedals();
		UpdateBrakeLights();
		// Stuck and upside-down resets only happen while racing.
		if(Scripts.levelScript.levelState == LevelScript.gameState.RACE)
		{
			UpsideDownCheck();
			GetStuckCheck();
		}

		UpdateWheelParticles();
		
		UpdateSkidMarks();
		
		horizontalInput = controller.horizontalInput;
		verticalInput = controller.verticalInput;
		
		nitroInput = controller.nitroInput;
		driftInput = controller.driftInput;
		
		// The car counts as grounded only when all four wheels touch. One wheel in the air puts
		// the engine on the airborne RPM path below, and it also stops drift and medal distance.
		if (FrontLeftWheelCollider.isGrounded == true && FrontRightWheelCollider.isGrounded == true && RearLeftWheelCollider.isGrounded == true && RearRightWheelCollider.isGrounded == true)
		{
			pCarOnGround = true;
		}
		else
		{
			pCarOnGround = false;
		}
		
		if (pCarOnGround == true)
		{
			// ShiftGears reads the EngineRPM left from the previous frame. The new RPM is then the
			// rear wheels' average rpm times the gear ratio and final drive: rear wheels at 300
			// rpm in a 2.71 gear with final drive 1 give 813.
			ShiftGears();
			
			EngineRPM = (((RearLeftWheelCollider.rpm + RearRightWheelCollider.rpm) / 2.0f) * (GearRatio[CurrentGear] * FinalDrive));
		}
		else
		{
			// In the air the RPM follows the throttle alone, so full throttle gives MaxEngineRPM.
			EngineRPM = MaxEngineRPM * Mathf.Abs(verticalInput);
			if (EngineRPM > MaxEngineRPM)
			{
				EngineRPM = MaxEngineRPM - 50;
			}
		}
		
		
		
		// carSpeed is the rigidbody speed times 5.76 (0.016 × 360), so 10 units per second reads
		// as 57.6. The thresholds used elsewhere are on this scale: 20 for drift and nitro, 10 for
		// particles, 2 and 1 for resets.
		GameData.carSpeed = (rigidbody.velocity.magnitude) * 0.016f;
		GameData.carSpeed *= 360f;
		
		// RACE releases the constraints. FINISHED brakes the car and returns. Any other state
		// freezes the body in place and returns.
		if(Scripts.levelScript.levelState == LevelScript.gameState.RACE)
		{
			rigidbody.constraints = RigidbodyConstraints.None;
		}
		else if(Scripts.levelScript.levelState == LevelScript.gameState.FINISHED)
		{
			// Same shutdown as BrakeCar, repeated every frame after the finish, plus skid silence
			// and drift decay.
			RearLeftWheelCollider.motorTorque = 0f;
			RearRightWheelCollider.motorTorque = 0f;
			
			FrontLeftWheelCollider.motorTorque = 0f;
			FrontRightWheelCollider.motorTorque = 0f;
			
			RearLeftWheelCollider.brakeTorque = 200;
			RearRightWheelCollider.brakeTorque = 200;
			
			Scripts.audioManager.StopSound("NitroStart");
			GameData.nitroPercentage = 0f;
			nitroState = nitroStateENUM.NORMAL;
			
			pCarBoosting = false;
			pCarDrifting = false;
			tSkidVolume = 0;
			// driftPercentage falls by 0.25 per second, so a full drift blend fades out in 4
			// seconds.
			GameData.driftPercentage = Mathf.Max(0f, GameData.driftPercentage - Time.deltaTime * 0.25f);
			
			SetupNormalWheels();
			return;
		}
		else
		{
			rigidbody.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation;
			return;
		}
		
		//PHYSICS
		int tMotorTorqueValue = (int)Mathf.Abs(Mathf.Min(Mathf.Abs(EngineRPM/300)+1.0f, 10));
		float tGearMul = 1.0f-((float)CurrentGear / GearRatio.Length);
		// The table index above is |EngineRPM| / 300 + 1, capped at 10 and truncated, so it runs
		// from 1 to 10 (EngineRPM 900 gives 4), and the table needs at least 11 entries. tGearMul
		// lowers torque per gear: with 6 ratios, gear 0 keeps full torque and gear 5 keeps 1 − 5/6
		// ≈ 0.17. All four wheels get the same torque, and negative input gives negative torque.
		RearLeftWheelCollider.motorTorque = EngineTorqueTable[tMotorTorqueValue] * EngineTorque * verticalInput * tGearMul;
		RearRightWheelCollider.motorTorque = EngineTorqueTable[tMotorTorqueValue] * EngineTorque * verticalInput * tGearMul;
		FrontLeftWheelCollider.motorTorque = EngineTorqueTable[tMotorTorqueValue] * EngineTorque * verticalInput * tGearMul;
		FrontRightWheelCollider.motorTorque = EngineTorqueTable[tMotorTorqueValue] * EngineTorque * verticalInput * tGearMul;
		
		// A car at rest has a zero normalized velocity, so the dot product is 0 and the car counts
		// as driving forward.
		if (Vector3.Dot(rigidbody.velocity.normalized, transform.forward) >= 0)
		{
			pCarDrivingForward = true;
		}
		else
		{
			pCarDrivingForward = false;
		}
		
		// Pressing reverse while rolling forward brakes the front wheels with 100. Pressing
		// forward while rolling backward brakes the rear wheels with 200. Otherwise the brake
		// torque is cleared every frame.
		if (verticalInput < 0 && pCarDrivingForward == true)
		{
			FrontLeftWheelCollider.brakeTorque = 100;
			FrontRightWheelCollider.brakeTorque = 100;
		}
		else
		{
			FrontLeftWheelCollider.brakeTorque = 0;
			FrontRightWheelCollider.brakeTorque = 0;
		}
		
		if (verticalInput > 0 && pCarDrivingForward == false)
		{
			RearLeftWheelCollider.brakeTorque = 200;
			RearRightWheelCollider.brakeTorque = 200;
		}
		else
		{
			RearLeftWheelCollider.brakeTorque = 0;
			RearRightWheelCollider.brakeTorque = 0;
		}
		
		//CODE FOR VIRTUAL BRAKE PEDAL ;)
		if (verticalInput < 0.1 && pCarDrivingForward == true)
		{
			// Below 0.1 throttle, coasting included, each frame applies a direct velocity change
			// of 2 units backward along the car, regardless of mass.
			rigidbody.AddRelativeForce(Vector3.back * 2, ForceMode.VelocityChange);
		}
		
		// A drift needs drift input, forward motion, speed above 20 and all four wheels down;
		// losing any one of these ends it.
		if (driftInput > 0 && pCarDrivingForward == true && GameData.carSpeed > 20 && pCarOnGround == true)
		{
			pCarDrifting = true;
		}
		else if (pCarDrifting)
		{
			// The drift distance, truncated to an int, goes to the interface and to medal 6, then
			// is cleared.
			Scripts.interfaceScript.interfacePanelScript.PickUp("Drift", (int)pDriftDistance);
			Scripts.medalsManager.UpdateMedal(6, (int)pDriftDistance);
			pCarDrifting = false;
			pDriftDistance = 0;
		}
		
		if (nitroInput > 0 && pCarDrivingForward == true && GameData.carSpeed > 20)
		{
			// The start sound plays only on the frame a boost begins, and not while paused. Ending
			// the boost stops it and reports the nitro distance to medal 7.
			if (pCarBoosting == false && !Data.pause)
			{
				Scripts.audioManager.PlaySFX("Vehicles/NitroStart");
			}
			pCarBoosting = true;
		}
		else
		{
			if (pCarBoosting)
			{
				Scripts.audioManager.StopSound("NitroStart");
			}
			if (pCarBoosting)
			{
				Scripts.interfaceScript.interfacePanelScript.PickUp("Nitro", (int)pNitroDistance);
				Scripts.medalsManager.UpdateMedal(7, (int)pNitroDistance);
				pCarBoosting = false;
				pNitroDistance = 0;
			}
		}
		
		if (pCarDrifting == true)
		{
			SetupDriftWheels();
			
			// driftPercentage is held at 1 during a drift, and SetWheelColliderSettings later uses
			// it to blend grip back in.
			GameData.driftPercentage = 1;
			
			tSkidVolume = 2.0f;
			
			// tDriftPower is 1 up to speed 400 and grows above it, so speed 500 gives 1.25.
			// Steering input then pushes the car sideways and yaws it, both scaled by
			// DriftMultiplier.
			float tDriftPower = Mathf.Max(400f, GameData.carSpeed) / 400f;
			
			rigidbody.AddRelativeForce(Vector3.left * horizontalInput * 0.25f * DriftMultiplier * tDriftPower, ForceMode.Force);
			rigidbody.AddTorque(Vector3.up * horizontalInput * 0.075f * DriftMultiplier * tDriftPower, ForceMode.Force);
		}
		else
		{
			tSkidVolume = 0;
			
			if(GameData.driftPercentage > 0f)
			{
				GameData.driftPercentage = Mathf.Max(0f, GameData.driftPercentage - Time.deltaTime * 0.25f);
			}
			
			SetupNormalWheels();
		}
		
		if (pCarBoosting == true)
		{
			// nitroPercentage rises by 0.5 × BoostTimeMultiplier per second and is held at 1, so
			// with a multiplier of 1 it saturates after 2 seconds. The forward velocity change
			// grows with it, from nothing at the start of a boost up to EngineNitroTorque per
			// frame.
			GameData.nitroPercentage = Mathf.Min(1, GameData.nitroPercentage = GameData.nitroPercentage + Time.deltaTime * 0.5f * BoostTimeMultiplier);
			
			rigidbody.AddRelativeForce(Vector3.forward * EngineNitroTorque * GameData.nitroPercentage, ForceMode.VelocityChange);
		}
		else
		{
			// Falls at the same rate when not boosting. Clearing the warning progress here means
			// releasing nitro at any time before the last beep saves the car.
			GameData.nitroPercentage = Mathf.Max(0, GameData.nitroPercentage = GameData.nitroPercentage - Time.deltaTime * 0.5f * BoostTimeMultiplier);
			
			pNitroWarningBeepAmount = 0;
			pNitroWarningBeepTime = 0f;
			nitroState = nitroStateENUM.NORMAL;
		}
		
		// At speed 0 this is 1, at 225 it is 0.5, and from 382.5 up it stays at 0.15.
		pTurnPercentage = 1f - Mathf.Min(0.85f, GameData.carSpeed/450f);
		
		// The Time.deltaTime × 50 factor equals 1 at 50 frames per second. At that rate, full
		// input steers by 10 × SteerMultiplier × pTurnPercentage degrees.
		FrontLeftWheelCollider.steerAngle = 10f * SteerMultiplier * horizontalInput * pTurnPercentage * (Time.deltaTime * 50);
		FrontRightWheelCollider.steerAngle = 10f * SteerMultiplier * horizontalInput * pTurnPercentage * (Time.deltaTime * 50);
	}
	
	/// <summary>
	/// Grows linearly with speed: 225 gives 6 and 450 gives 12.
	/// </summary>
	public float GetMotionBlurThreshold()
	{
		return (GameData.carSpeed/450f)*12f;
	}
	
	/// <summary>
	/// The cap blends from MaxVelocity toward MaxNitroVelocity with nitroPercentage. With the
	/// default limits and nitro at 0.5, the squared check is against Lerp(900, 1225) = 1062.5. A
	/// faster car is set to 32.5 units per second in its current direction, whose square, 1056.25,
	/// sits just under that check. Vertical speed counts toward the cap.
	/// </summary>
	private void LimitVelocity()
	{
		Vector3 tVelocity = rigidbody.velocity;
		float sqrSpeed = tVelocity.sqrMagnitude;
		
		float tLerpSqrMaxVelocity = Mathf.Lerp(sqrMaxVelocity, sqrMaxNitroVelocity, GameData.nitroPercentage);
		if(sqrSpeed > tLerpSqrMaxVelocity)
		{
			float tLerpMaxVelocity = Mathf.Lerp(MaxVelocity, MaxNitroVelocity, GameData.nitroPercentage);
			rigidbody.velocity = tVelocity.normalized * tLerpMaxVelocity;
		}
	}
	
	/// <summary>
	/// Distance since pOldPosition counts toward drift or nitro only with all four wheels down, so
	/// airborne stretches add nothing. FixedUpdate also moves pOldPosition, so each frame counts
	/// only the movement since the later of the two updates.
	/// </summary>
	private void UpdateCarMedals()
	{
		float tDistance = Mathf.Abs(Vector3.Distance(transform.position, pOldPosition)); 
		
		if (pCarDrifting == true && pCarOnGround == true)
		{
			pDriftDistance += tDistance;
		}
		if (pCarBoosting && pCarOnGround == true)
		{
			pNitroDistance += tDistance;
		}
		pOldPosition = transform.position;
	}
	
	/// <summary>
	/// Cuts motor torque, brakes the rear wheels with 200, and ends nitro and drift at once without
	/// reporting their distances.
	/// </summary>
	public void BrakeCar()
	{
		RearLeftWheelCollider.motorTorque = 0f;
		RearRightWheelCollider.motorTorque = 0f;
		
		FrontLeftWheelCollider.motorTorque = 0f;
		FrontRightWheelCollider.motorTorque = 0f;
		
		RearLeftWheelCollider.brakeTorque = 200;
		RearRightWheelCollider.brakeTorque = 200;
		
		Scripts.audioManager.StopSound("NitroStart");
		GameData.nitroPercentage = 0f;
		nitroState = nitroStateENUM.NORMAL;
		
		pCarBoosting = false;
		pCarDrifting = false;
		
		SetupNormalWheels();
	}
	
	/// <summary>
	/// Removes the wheel colliders and anti-roll bars and flings the debris parts and visual wheels
	/// loose with fire, removing them after 5 seconds. It swaps in the wrecked mesh and material,
	/// throws the body up with a random spin, and silences and disables the car. Finally it tells
	/// the level script. Afterwards pCarDestroyed stops Update and FixedUpdate.
	/// </summary>
	private void DestroyCar()
	{
		Scripts.checkpointManager.RemoveTrackPhysicsMaterial();
		// Medal 8 progress goes up by one per wreck.
		Scripts.medalsManager.UpdateMedal(8, GameData.medalProgression["Medal" + 8].i + 1);
		
		Scripts.audioManager.StopAllSounds();
		Scripts.audioManager.PlaySFX("Effects/Explosion1");
		Scripts.audioManager.PlaySFX("Effects/FireLoop", 0.5f, -1);
		
		nitroState = nitroStateENUM.NORMAL;
		
		ChangeMaterialOfChildrenTo(pWheelLB, tDestroyedMaterial);
		ChangeMaterialOfChildrenTo(pWheelLF, tDestroyedMaterial);
		ChangeMaterialOfChildrenTo(pWheelRB, tDestroyedMaterial);
		ChangeMaterialOfChildrenTo(pWheelRF, tDestroyedMaterial);
		
		// Debris parts named car + Debris0 to Debris3 are looked up scene-wide, and missing ones
		// are skipped. Each gets a renderer, a body and a box collider and leaves the car's
		// hierarchy. It starts at 1.3 times the car's velocity plus a random kick and is destroyed
		// after 5 seconds.
		for(int i = 0; i < 4; i++)
		{
			GameObject tCarDetached = GameObject.Find(car + "Debris" + i);
			if(tCarDetached != null)
			{
				tCarDetached.AddComponent<MeshRenderer>();
				tCarDetached.renderer.castShadows = false;
				tCarDetached.renderer.receiveShadows = false;
				tCarDetached.renderer.sharedMaterial = Loader.LoadMaterial("Shared", "Cars/CarDestroyed_Material");
				tCarDetached.AddComponent<Rigidbody>();
				tCarDetached.rigidbody.drag = 0.3f;
				tCarDetached.rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
				tCarDetached.AddComponent<BoxCollider>();
				tCarDetached.transform.parent = null;
				tCarDetached.rigidbody.velocity = rigidbody.velocity * 1.3f;
				tCarDetached.rigidbody.AddForce(new Vector3(Random.Range(-1000f, 1000f), 1000, Random.Range(-1000f, 1000f)));
				tCarDetached.rigidbody.AddRelativeTorque(
					Random.Range(-10000 * rigidbody.mass, 10000 * rigidbody.mass), 
					Random.Range(-10000 * rigidbody.mass, 10000 * rigidbody.mass), 
					Random.Range(-10000 * rigidbody.mass, 10000 * rigidbody.mass));
				Destroy(tCarDetached, 5.0f);
				
				GameObject tFire = Loader.LoadGameObject("Shared", "Effects/Fire_PS");
				tFire.transform.parent = tCarDetached.transform;
				tFire.transform.localPosition = Vector3.zero;
			}
		}
		
		GameObject tExplosion = Loader.LoadGameObject("Shared", "Effects/Explosion_PS");
		tExplosion.transform.parent = transform;
		tExplosion.transform.localPosition = Vector3.zero;
		
		rigidbody.AddRelativeForce(new Vector3(0, 1000 * rigidbody.mass, 0));
		rigidbody.AddRelativeTorque(
			Random.Range(-10000 * rigidbody.mass, 10000 * rigidbody.mass), 
			Random.Range(-10000 * rigidbody.mass, 10000 * rigidbody.mass), 
			Random.Range(-10000 * rigidbody.mass, 10000 * rigidbody.mass));
		
		RearLeftWheelCollider.motorTorque = 0f;
		RearRightWheelCollider.motorTorque = 0f;
		
		FrontLeftWheelCollider.motorTorque = 0f;
		FrontRightWheelCollider.motorTorque = 0f;
		
		RearLeftWheelCollider.brakeTorque = 2000;
		RearRightWheelCollider.brakeTorque = 2000;
		
		// Destroy removes the colliders at the end of the frame, while the anti-roll bars that
		// reference them are removed immediately just below.
		Destroy(RearLeftWheelCollider);
		Destroy(RearRightWheelCollider);
		Destroy(FrontLeftWheelCollider);
		Destroy(FrontRightWheelCollider);
		
		pCarDestroyed = true;
		pCarBoosting = false;
		pCarDrifting = false;
		
		GameData.nitroPercentage = 0f;
		GameData.carSpeed = 0;
		nitroState = nitroStateENUM.NORMAL;
		
		AntiRollBarMCar[] tAntiRollBars = gameObject.GetComponents<AntiRollBarMCar>();
		foreach(AntiRollBarMCar tARB in tAntiRollBars)
		{
			DestroyImmediate(tARB);
		}
		// Each visual wheel found through its WheelAlignMCar component becomes a loose physics
		// object with fire. Its WheelAlignMCar component is removed at once after the wheel leaves
		// the car.
		WheelAlignMCar[] tWheels = gameObject.GetComponentsInChildren<WheelAlignMCar>();
		foreach(WheelAlignMCar tWheel in tWheels)
		{
			tWheel.gameObject.AddComponent<Rigidbody>();
			tWheel.gameObject.rigidbody.drag = 0.3f;
			tWheel.gameObject.rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
			
			tWheel.gameObject.AddComponent<BoxCollider>();
			
			tWheel.gameObject.transform.parent = null;
			
			tWheel.gameObject.rigidbody.velocity = rigidbody.velocity * 1.3f;
			tWheel.gameObject.rigidbody.AddForce(new Vector3(Random.Range(-1000f, 1000f), 1000, Random.Range(-1000f, 1000f)));
			tWheel.gameObject.rigidbody.AddRelativeTorque(
				Random.Range(-10000 * rigidbody.mass, 10000 * rigidbody.mass), 
				Random.Range(-10000 * rigidbody.mass, 10000 * rigidbody.mass), 
				Random.Range(-10000 * rigidbody.mass, 10000 * rigidbody.mass));
			Destroy(tWheel.gameObject, 5.0f);
			
			GameObject tFire = Loader.LoadGameObject("Shared", "Effects/Fire_PS");
			tFire.transform.parent = tWheel.gameObject.transform;
			tFire.transform.localPosition = Vector3.zero;
			
			DestroyImmediate(tWheel);
		}
		// The model takes its mesh from a scene object named car + _Destroyed.
		pCarModel.GetComponent<MeshFilter>().mesh = GameObject.Find(car + "_Destroyed").GetComponent<MeshFilter>().mesh;
		pCarModel.renderer.sharedMaterial = tDestroyedMaterial;
		
		// The light objects are destroyed but stay in their lists. UpdateBrakeLights returns early
		// once pCarDestroyed is set, so it never reaches them.
		foreach(GameObject tFrontLight in frontLights)
		{
			DestroyImmediate(tFrontLight);
		}
		foreach(GameObject tRearLight in rearLights)
		{
			DestroyImmediate(tRearLight);
		}
		foreach(GameObject tBrakeLight in brakeLights)
		{
			DestroyImmediate(tBrakeLight);
		}
		
		// pCarBoosting is already false here, so this turns the nitro flames off and plays the
		// nitro-off effect if more than 2 seconds of boost had built up.
		UpdateExhaustEffects();
		
		// Marking the car airborne makes UpdateWheelParticles turn every ground emitter off.
		pCarOnGround = false;
		UpdateWheelParticles();
		
		tEngineLoop.volume = 0.0f;
		tEngineTransmission.volume = 0.0f;
		tEngineIdle.volume = 0.0f;
		tSkidTarmac.volume = 0.0f;
		tSkidOffroad.volume = 0.0f;
		
		DeactivateInput();
		shadowBlob.SetActive(false);
		
		Scripts.levelScript.Destroyed();
	}
	
	/// <summary>
	/// Sets the shared material on every renderer under aGameObject, the object's own included.
	/// </summary>
	private void ChangeMaterialOfChildrenTo(GameObject aGameObject, Material aMaterial)
	{
		Renderer[] tChildren = aGameObject.GetComponentsInChildren<Renderer>();
		foreach(Renderer tChild in tChildren)
		{
			tChild.sharedMaterial = aMaterial;
		}
	}
	
	/// <summary>
	/// Upshifts when |EngineRPM| reaches MaxEngineRPM while moving forward, and downshifts when it
	/// falls to MinEngineRPM or below; it shifts at most one gear per frame. With limits of 1250
	/// and 2000, any RPM in between keeps the gear. Driving backward never upshifts.
	/// </summary>
	private void ShiftGears()
	{
		if(Mathf.Abs(EngineRPM) >= MaxEngineRPM)
		{
			if (pCarDrivingForward == false)
			{
				return;
			}
			
			CurrentGear++;
			// In top gear the shift is undone and EngineRPM is pulled 250 below the limit, with no
			// flames or sound.
			if(CurrentGear > GearRatio.Length-1)
			{
				CurrentGear = GearRatio.Length-1;
				EngineRPM = MaxEngineRPM - 250;
				return;
			}
			
			SpawnExhaustFlames();
			
			AudioSource tempAudio = Scripts.audioManager.PlaySFX("Vehicles/ExhaustFlame");
			tempAudio.pitch = Random.Range(0.8f, 1.3f);
		}
		else if(Mathf.Abs(EngineRPM) <= MinEngineRPM)
		{
			// At gear 0 a low RPM steps to -1 and is clamped back, so idling never spawns flames.
			// A real downshift spawns them unless it lands in gear 0.
			CurrentGear--;
			if(CurrentGear < 0)
			{
				CurrentGear = 0;
			}
			if(CurrentGear > 0)
			{
				SpawnExhaustFlames();

				AudioSource tempAudio = Scripts.audioManager.PlaySFX("Vehicles/ExhaustFlame");
				tempAudio.pitch = Random.Range(0.5f, 1f);
			}
		}
	}
	
	/// <summary>
	/// Counts down to a wreck while nitro stays at its peak. NORMAL moves on once nitroPercentage
	/// is exactly 1, which the cap in Update produces. WARNING beeps every 0.5 s until 4 beeps,
	/// CRITICAL every 0.25 s until 8, and TERMINAL every 0.125 s until 16, after which DestroyCar
	/// runs, about 2 + 1 + 1 seconds after saturation. Update resets the state and count whenever
	/// boosting stops.
	/// </summary>
	private void UpdateNitroState()
	{
		switch(nitroState)
		{
			case nitroStateENUM.NORMAL:
				if(GameData.nitroPercentage == 1)
				{
					nitroState = nitroStateENUM.WARNING;
				}
				break;
			case nitroStateENUM.WARNING:
				pNitroWarningBeepTime += Time.deltaTime;
				if(pNitroWarningBeepTime > 0.5f)
				{
					pNitroWarningBeepAmount++;
					pNitroWarningBeepTime = 0.0f;
					Scripts.audioManager.PlaySFX("Interface/Warning");
					Scripts.interfaceScript.interfacePanelScript.NitroWarning();
				}
				if(pNitroWarningBeepAmount == 4)
				{
					nitroState = nitroStateENUM.CRITICAL;
				}
				break;
			case nitroStateENUM.CRITICAL:
				pNitroWarningBeepTime += Time.deltaTime;
				if(pNitroWarningBeepTime > 0.25f)
				{
					pNitroWarningBeepAmount++;
					pNitroWarningBeepTime = 0.0f;
					Scripts.audioManager.PlaySFX("Interface/Warning");
					Scripts.interfaceScript.interfacePanelScript.NitroWarning();
				}
				if(pNitroWarningBeepAmount == 8)
				{
					nitroState = nitroStateENUM.TERMINAL;
				}
				break;
			case nitroStateENUM.TERMINAL:
				pNitroWarningBeepTime += Time.deltaTime;
				if(pNitroWarningBeepTime > 0.125f)
				{
					pNitroWarningBeepAmount++;
					pNitroWarningBeepTime = 0.0f;
					Scripts.audioManager.PlaySFX("Interface/Warning");
					Scripts.interfaceScript.interfacePanelScript.NitroWarning();
				}
				if(pNitroWarningBeepAmount == 16)
				{
					DestroyCar();
				}
				break;
		}
	}
	
	/// <summary>
	/// For each nitro dummy this loads a nitro flame plus three one-shot exhaust effects (shift,
	/// nitro off, throttle off). Each is placed on the dummy through ResetToParent and kept stopped
	/// until replayed.
	/// </summary>
	private void BuildNitroEffects()
	{
		pNitroFlames = new List<GameObject>();
		for(int i = 0; i < pNitroDummies.Count; i++)
		{
			GameObject tNitroDummy = pNitroDummies[i];
			GameObject tNitroFlame = Loader.LoadGameObject("Shared", "Effects/ExhaustNitro_PS");
			
			//Set parent, position and rotation to NitroDummy
			tNitroFlame.transform.ResetToParent(tNitroDummy);
			
			//Start off, they're activated when player boosts
			tNitroFlame.SetActive(false);
			
			pNitroFlames.Add(tNitroFlame);
			
			//Shift flames
			GameObject tExhaustShift = Loader.LoadGameObject("Shared", "Effects/ExhaustShift_PS");
			tExhaustShift.transform.ResetToParent(tNitroDummy);
			tExhaustShift.StopInChildren();
			
			exhaustShifts.Add(tExhaustShift);
			
			//Nitro stops
			GameObject tExhaustNitroOff = Loader.LoadGameObject("Shared", "Effects/ExhaustNitroOff_PS");
			tExhaustNitroOff.transform.ResetToParent(tNitroDummy);
			tExhaustNitroOff.StopInChildren();
			
			exhaustNitroOffs.Add(tExhaustNitroOff);
			
			//Throttle released
			GameObject tExhaustThrottleOff = Loader.LoadGameObject("Shared", "Effects/ExhaustThrottleOff_PS");
			tExhaustThrottleOff.transform.ResetToParent(tNitroDummy);
			tExhaustThrottleOff.StopInChildren();
			
			exhaustThrottleOffs.Add(tExhaustThrottleOff);
		}
	}
	
	/// <summary>
	/// The nitro flames are shown while boosting and hidden otherwise, and their start size follows
	/// nitroPercentage, from 0.3 to 1.3. With no nitro dummies the loop never runs and pNitroTime
	/// never changes.
	/// </summary>
	private void UpdateExhaustEffects()
	{
		for(int i = 0; i < pNitroFlames.Count; i++)
		{
			if(pCarBoosting)
			{
				// Shared by all flames, so each adds its share of the frame.
				pNitroTime += Time.deltaTime / pNitroFlames.Count;
				pNitroFlames[i].particleSystem.startSize = GameData.nitroPercentage + 0.3f;
				pNitroFlames[i].SetActive(true);
			}
			else
			{
				// Only the first flame's pass can see more than 2 seconds, because it clears the
				// timer, so the nitro-off effect and sound play once rather than once per flame.
				if(pNitroTime > 2.0f)
				{
					SpawnNitroOffFlames();
					Scripts.audioManager.PlaySFX("Vehicles/ExhaustNitroOff");
				}
				pNitroTime = 0.0f;
				pNitroFlames[i].SetActive(false);
			}
		}
		
		// Releasing the throttle after more than 3 seconds of accumulated throttle plays the
		// throttle-off flames and sound once.
		if(verticalInput < 0.1)
		{
			if(pFullThrottleTime > 3.0f)
			{
				pFullThrottleTime = 0.0f;
				SpawnThrottleOffFlames();
				Scripts.audioManager.PlaySFX("Vehicles/ExhaustNitroOff");
			}
		}
		else
		{
			pFullThrottleTime += Time.deltaTime;
		}
	}
	
	/// <summary>
	/// Replays the shift effect at every exhaust; ShiftGears calls it on each upshift and on each
	/// downshift that stays above gear 0.
	/// </summary>
	private void SpawnExhaustFlames()
	{
		foreach(GameObject tExhaustShift in exhaustShifts)
		{
			tExhaustShift.PlayInChildren();
		}
	}
	
	private void SpawnNitroOffFlames()
	{
		foreach(GameObject tExhaustNitroOff in exhaustNitroOffs)
		{
			tExhaustNitroOff.PlayInChildren();
		}
	}
	
	private void SpawnThrottleOffFlames()
	{
		foreach(GameObject tExhaustThrottleOff in exhaustThrottleOffs)
		{
			tExhaustThrottleOff.PlayInChildren();
		}
	}
	
	/// <summary>
	/// Puts four WheelColliders under a WheelColliders container raised by 1 unit. Each is centred
	/// on the matching car + Wheel_XX child moved down by 1, which cancels the container's lift, so
	/// the centres sit at the model's wheel positions. Each model wheel is then set to the collider
	/// radius in height, and an anti-roll bar is added per axle. The four wheel objects must be
	/// direct children of the car.
	/// </summary>
	public void BuildWheelColliders(string aCar)
	{
		GameObject wheelColliders = new GameObject();
		wheelColliders.name = "WheelColliders";
		wheelColliders.transform.parent = gameObject.transform;
		wheelColliders.transform.localPosition = new Vector3(0, 1, 0);
		wheelColliders.transform.localRotation = Quaternion.Euler(Vector3.zero);
		
		GameObject wheelColliderLF = new GameObject();
		GameObject wheelColliderLB = new GameObject();
		GameObject wheelColliderRF = new GameObject();
		GameObject wheelColliderRB = new GameObject();
		
		wheelColliderLF.transform.parent = wheelColliders.transform;
		wheelColliderLB.transform.parent = wheelColliders.transform;
		wheelColliderRF.transform.parent = wheelColliders.transform;
		wheelColliderRB.transform.parent = wheelColliders.transform;
		
		wheelColliderLF.transform.localPosition = new Vector3(0, 0, 0);
		wheelColliderLF.transform.localRotation = Quaternion.Euler(Vector3.zero);
		wheelColliderLB.transform.localPosition = new Vector3(0, 0, 0);
		wheelColliderLB.transform.localRotation = Quaternion.Euler(Vector3.zero);
		wheelColliderRF.transform.localPosition = new Vector3(0, 0, 0);
		wheelColliderRF.transform.localRotation = Quaternion.Euler(Vector3.zero);
		wheelColliderRB.transform.localPosition = new Vector3(0, 0, 0);
		wheelColliderRB.transform.localRotation = Quaternion.Euler(Vector3.zero);
		
		wheelColliderLF.AddComponent<WheelCollider>();
		wheelColliderLB.AddComponent<WheelCollider>();
		wheelColliderRF.AddComponent<WheelCollider>();
		wheelColliderRB.AddComponent<WheelCollider>();

		GetWheelColliderSettings(wheelColliderLF.GetComponent<WheelCollider>());
		GetWheelColliderSettings(wheelColliderLB.GetComponent<WheelCollider>());
		GetWheelColliderSettings(wheelColliderRF.GetComponent<WheelCollider>());
		GetWheelColliderSettings(wheelColliderRB.GetComponent<WheelCollider>());
		
		FrontLeftWheelCollider = wheelColliderLF.GetComponent<WheelCollider>();
		FrontRightWheelCollider = wheelColliderRF.GetComponent<WheelCollider>();
		RearLeftWheelCollider = wheelColliderLB.GetComponent<WheelCollider>();
		RearRightWheelCollider = wheelColliderRB.GetComponent<WheelCollider>();
	
		wheelColliderLF.name = "WheelCollider_LF";
		wheelColliderLB.name = "WheelCollider_LB";
		wheelColliderRF.name = "WheelCollider_RF";
		wheelColliderRB.name = "WheelCollider_RB";
		
		wheelColliderLF.GetComponent<WheelCollider>().center = gameObject.transform.FindChild(aCar + "Wheel_LF").transform.localPosition + Vector3.down;
		wheelColliderLB.GetComponent<WheelCollider>().center = gameObject.transform.FindChild(aCar + "Wheel_LB").transform.localPosition + Vector3.down;
		wheelColliderRF.GetComponent<WheelCollider>().center = gameObject.transform.FindChild(aCar + "Wheel_RF").transform.localPosition + Vector3.down;
		wheelColliderRB.GetComponent<WheelCollider>().center = gameObject.transform.FindChild(aCar + "Wheel_RB").transform.localPosition + Vector3.down;
		
		gameObject.transform.FindChild(aCar + "Wheel_LF").transform.localPosition = new Vector3(gameObject.transform.FindChild(aCar + "Wheel_LF").transform.localPosition.x, 
			pWheelColliderRadius, 
			gameObject.transform.FindChild(aCar + "Wheel_LF").transform.localPosition.z);
		gameObject.transform.FindChild(aCar + "Wheel_LB").transform.localPosition = new Vector3(gameObject.transform.FindChild(aCar + "Wheel_LB").transform.localPosition.x, 
			pWheelColliderRadius, 
			gameObject.transform.FindChild(aCar + "Wheel_LB").transform.localPosition.z);
		gameObject.transform.FindChild(aCar + "Wheel_RF").transform.localPosition = new Vector3(gameObject.transform.FindChild(aCar + "Wheel_RF").transform.localPosition.x, 
			pWheelColliderRadius, 
			gameObject.transform.FindChild(aCar + "Wheel_RF").transform.localPosition.z);
		gameObject.transform.FindChild(aCar + "Wheel_RB").transform.localPosition = new Vector3(gameObject.transform.FindChild(aCar + "Wheel_RB").transform.localPosition.x, 
			pWheelColliderRadius, 
			gameObject.transform.FindChild(aCar + "Wheel_RB").transform.localPosition.z);
		
		AntiRollBarMCar frontAntiRollBar = gameObject.AddComponent<AntiRollBarMCar>();
		AntiRollBarMCar rearAntiRollBar = gameObject.AddComponent<AntiRollBarMCar>();

		frontAntiRollBar.WheelL = wheelColliderLF.GetComponent<WheelCollider>();
		frontAntiRollBar.WheelR = wheelColliderRF.GetComponent<WheelCollider>();
		
		rearAntiRollBar.WheelL = wheelColliderLB.GetComponent<WheelCollider>();
		rearAntiRollBar.WheelR = wheelColliderRB.GetComponent<WheelCollider>();
	}
	
	/// <summary>
	/// Sets the starting suspension and friction: a spring of 1 with no damping, and sideways grip
	/// peaking at 4000. JointSpring and WheelFrictionCurve are value types, so the edited copies
	/// only take effect when assigned back to the collider at the end.
	/// </summary>
	private WheelCollider GetWheelColliderSettings(WheelCollider tWheelCollider)
	{
		tWheelCollider.mass = 1;
		tWheelCollider.radius = pWheelColliderRadius;
		tWheelCollider.suspensionDistance = 0.30f;

		
		JointSpring tJS = new JointSpring();
		tJS.spring = 1.0f;
		tJS.damper = 0.0f;
		tJS.targetPosition = 0.0f;
		
		WheelFrictionCurve tForwardFriction = tWheelCollider.forwardFriction;
		tForwardFriction.extremumSlip = 1.0f;
		tForwardFriction.extremumValue = 2000f;
		tForwardFriction.asymptoteSlip = 2f;
		tForwardFriction.asymptoteValue = 1000f;
		tForwardFriction.stiffness = 1.0f;
		
		WheelFrictionCurve tSidewaysFriction = tWheelCollider.sidewaysFriction;
		tSidewaysFriction.extremumSlip = 3f;
		tSidewaysFriction.extremumValue = 4000;
		tSidewaysFriction.asymptoteSlip = 6f;
		tSidewaysFriction.asymptoteValue = 2000f;
		tSidewaysFriction.stiffness = 0.5f;
		
		tWheelCollider.suspensionSpring = tJS;
		tWheelCollider.forwardFriction = tForwardFriction;
		tWheelCollider.sidewaysFriction = tSidewaysFriction;
		
		return tWheelCollider;
	}
	
	/// <summary>
	/// Runs every frame outside a drift. Because it passes Tarmac, SetWheelColliderSettings takes
	/// its first Normal branch.
	/// </summary>
	private void SetupNormalWheels()
	{
		SetWheelColliderSettings(FrontLeftWheelCollider, "Normal", "Tarmac");
		SetWheelColliderSettings(FrontRightWheelCollider, "Normal", "Tarmac");
		SetWheelColliderSettings(RearLeftWheelCollider, "Normal", "Tarmac");
		SetWheelColliderSettings(RearRightWheelCollider, "Normal", "Tarmac");
	}
	/// <summary>
	/// The Drift settings don't depend on the ground type passed in.
	/// </summary>
	private void SetupDriftWheels()
	{
		SetWheelColliderSettings(FrontLeftWheelCollider, "Drift", pCarGroundType);
		SetWheelColliderSettings(FrontRightWheelCollider, "Drift", pCarGroundType);
		SetWheelColliderSettings(RearLeftWheelCollider, "Drift", pCarGroundType);
		SetWheelColliderSettings(RearRightWheelCollider, "Drift", pCarGroundType);
	}
	
	/// <summary>
	/// Normal moves each value back from what the collider holds toward fixed targets: each field
	/// becomes Lerp(target, current, tMul), and tMul works out to GameData.driftPercentage. At 1
	/// the drift values stay. At 0.5 the forward extremum goes from 20 to Lerp(2000, 20, 0.5) =
	/// 1010. At 0 the targets apply outright. Each frame starts from the last result, so grip
	/// returns exponentially while driftPercentage decays.
	/// </summary>
	private WheelCollider SetWheelColliderSettings(WheelCollider tWheelCollider, string aType, string aGroundType)
	{
		if(aType == "Normal")
		{
			if(aGroundType == "Tarmac" || pCarGroundType == "Dirt")
			{
				float tMul = GameData.driftPercentage*Time.deltaTime*(1.0f/Time.deltaTime);
				
				tWheelCollider.mass = 1;
				tWheelCollider.radius = pWheelColliderRadius;
				tWheelCollider.suspensionDistance = 0.30f;
				
				// The suspension target position is 0.5 here, where the initial setup used 0.
				JointSpring tJS = new JointSpring();
				tJS.spring = 1.0f;
				tJS.damper = 0.0f;
				tJS.targetPosition = 0.5f;
				
				WheelFrictionCurve tForwardFriction = tWheelCollider.forwardFriction;
				tForwardFriction.extremumSlip = Mathf.Lerp(1.0f, tForwardFriction.extremumSlip, tMul);
				tForwardFriction.extremumValue = Mathf.Lerp(2000f, tForwardFriction.extremumValue, tMul);
				tForwardFriction.asymptoteSlip = Mathf.Lerp(2f, tForwardFriction.asymptoteSlip, tMul);
				tForwardFriction.asymptoteValue = Mathf.Lerp(1000f, tForwardFriction.asymptoteValue, tMul);
				tForwardFriction.stiffness = Mathf.Lerp(1.0f, tForwardFriction.stiffness, tMul);
				
				WheelFrictionCurve tSidewaysFriction = tWheelCollider.sidewaysFriction;
				tSidewaysFriction.extremumSlip = Mathf.Lerp(3f, tSidewaysFriction.extremumSlip, tMul);
				tSidewaysFriction.extremumValue = Mathf.Lerp(40000, tSidewaysFriction.extremumValue, tMul);
				tSidewaysFriction.asymptoteSlip = Mathf.Lerp(6f, tSidewaysFriction.asymptoteSlip, tMul);
				tSidewaysFriction.asymptoteValue = Mathf.Lerp(20000f, tSidewaysFriction.asymptoteValue, tMul);
				tSidewaysFriction.stiffness = Mathf.Lerp(0.5f, tSidewaysFriction.stiffness, tMul);

				tWheelCollider.suspensionSpring = tJS;
				tWheelCollider.forwardFriction = tForwardFriction;
				tWheelCollider.sidewaysFriction = tSidewaysFriction;
			}
			else
			{
				float tMul = GameData.driftPercentage*Time.deltaTime*(1.0f/Time.deltaTime);
				
				tWheelCollider.mass = 1;
				tWheelCollider.radius = pWheelColliderRadius;
				tWheelCollider.suspensionDistance = 0.30f;
				
				JointSpring tJS = new JointSpring();
				tJS.spring = 1.0f;
				tJS.damper = 0.0f;
				tJS.targetPosition = 0.5f;
				
				// Compared with the first branch, forward grip here is 70% (1400 and 700), and the
				// sideways curve peaks at a slip 100 times larger with half the stiffness.
				WheelFrictionCurve tForwardFriction = tWheelCollider.forwardFriction;
				tForwardFriction.extremumSlip = Mathf.Lerp(1.0f, tForwardFriction.extremumSlip, tMul);
				tForwardFriction.extremumValue = Mathf.Lerp(1400f, tForwardFriction.extremumValue, tMul);
				tForwardFriction.asymptoteSlip = Mathf.Lerp(2f, tForwardFriction.asymptoteSlip, tMul);
				tForwardFriction.asymptoteValue = Mathf.Lerp(700f, tForwardFriction.asymptoteValue, tMul);
				tForwardFriction.stiffness = Mathf.Lerp(1.0f, tForwardFriction.stiffness, tMul);
				
				WheelFrictionCurve tSidewaysFriction = tWheelCollider.sidewaysFriction;
				tSidewaysFriction.extremumSlip = Mathf.Lerp(300f, tSidewaysFriction.extremumSlip, tMul);
				tSidewaysFriction.extremumValue = Mathf.Lerp(40000, tSidewaysFriction.extremumValue, tMul);
				tSidewaysFriction.asymptoteSlip = Mathf.Lerp(600f, tSidewaysFriction.asymptoteSlip, tMul);
				tSidewaysFriction.asymptoteValue = Mathf.Lerp(20000f, tSidewaysFriction.asymptoteValue, tMul);
				tSidewaysFriction.stiffness = Mathf.Lerp(0.25f, tSidewaysFriction.stiffness, tMul);
				
				tWheelCollider.suspensionSpring = tJS;
				tWheelCollider.forwardFriction = tForwardFriction;
				tWheelCollider.sidewaysFriction = tSidewaysFriction;
			}
		}
		
		// Drift replaces the values outright with very low forward grip and an extremely wide
		// sideways slip range.
		if(aType == "Drift")
		{
			tWheelCollider.mass = 1;
			tWheelCollider.radius = pWheelColliderRadius;
			tWheelCollider.suspensionDistance = 0.30f;
			
			JointSpring tJS = new JointSpring();
			tJS.spring = 1.0f;
			tJS.damper = 0.0f;
			tJS.targetPosition = 0.5f;
			
			WheelFrictionCurve tForwardFriction = tWheelCollider.forwardFriction;
			tForwardFriction.extremumSlip = 1.0f;
			tForwardFriction.extremumValue = 20f;
			tForwardFriction.asymptoteSlip = 2f;
			tForwardFriction.asymptoteValue = 10f;
			tForwardFriction.stiffness = 1.0f;
			
			WheelFrictionCurve tSidewaysFriction = tWheelCollider.sidewaysFriction;
			tSidewaysFriction.extremumSlip = 30000f;
			tSidewaysFriction.extremumValue = 400000;
			tSidewaysFriction.asymptoteSlip = 60000f;
			tSidewaysFriction.asymptoteValue = 200000f;
			tSidewaysFriction.stiffness = 0.25f;
			
			tWheelCollider.suspensionSpring = tJS;
			tWheelCollider.forwardFriction = tForwardFriction;
			tWheelCollider.sidewaysFriction = tSidewaysFriction;
		}
		return tWheelCollider;
	}
	
	/// <summary>
	/// For a wheel type other than none, loads four copies of the wheel prefab and sets reflection
	/// colours and the skybox environment map on their material. Each copy goes at a model wheel
	/// position, turned -90° on the left and +90° on the right, scaled by WheelSize. The model
	/// wheel's own mesh and renderer are removed, and a WheelAlignMCar is linked to the matching
	/// collider found by name.
	/// </summary>
	public void BuildWheels(string aCar)
	{
		string tWheelType = Data.Shared["Car"].d[aCar].d["Wheel"].s;
		
		if(tWheelType != "none")
		{
			pWheelLB = Loader.LoadGameObject("Shared", "Wheels/Wheel" + tWheelType + "_Prefab");
			pWheelLF = Loader.LoadGameObject("Shared", "Wheels/Wheel" + tWheelType + "_Prefab");
			pWheelRB = Loader.LoadGameObject("Shared", "Wheels/Wheel" + tWheelType + "_Prefab");
			pWheelRF = Loader.LoadGameObject("Shared", "Wheels/Wheel" + tWheelType + "_Prefab");
			
			GameObject tWheelObj = pWheelLB.transform.GetChild(0).gameObject;
			Color tSunColor = GameObject.Find("SunLight").light.color;
			
			// Only pWheelLB's material is edited; because it is the shared material, the change
			// reaches every renderer that uses that same material.
			Material reflectiveMaterial = tWheelObj.renderer.sharedMaterial;
			reflectiveMaterial.SetColor("_SpecularColor", tSunColor);
			
			Texture tEnvironmentMap = Loader.LoadTexture("Shared", "Skybox/" + skybox + "EnvMap_Texture");
			reflectiveMaterial.SetTexture("_EnvironmentMap", tEnvironmentMap);
			
			// The environment colour is the sun colour with its alpha lowered.
			tSunColor.a = 0.2509804f;
			reflectiveMaterial.SetColor("_EnvironmentColor", tSunColor);
			
			pWheelLB.transform.parent = gameObject.transform.FindChild(aCar + "Wheel_LB").transform;
			pWheelLF.transform.parent = gameObject.transform.FindChild(aCar + "Wheel_LF").transform;
			pWheelRB.transform.parent = gameObject.transform.FindChild(aCar + "Wheel_RB").transform;
			pWheelRF.transform.parent = gameObject.transform.FindChild(aCar + "Wheel_RF").transform;
			
			pWheelLB.transform.localRotation = Quaternion.Euler(new Vector3(0, -90, 0));
			pWheelLF.transform.localRotation = Quaternion.Euler(new Vector3(0, -90, 0));
			pWheelRB.transform.localRotation = Quaternion.Euler(new Vector3(0, 90, 0));
			pWheelRF.transform.localRotation = Quaternion.Euler(new Vector3(0, 90, 0));
			
			pWheelLB.transform.localPosition = Vector3.zero;
			pWheelLF.transform.localPosition = Vector3.zero;
			pWheelRB.transform.localPosition = Vector3.zero;
			pWheelRF.transform.localPosition = Vector3.zero;
			
			float tWheelSize = Data.Shared["Car"].d[aCar].d["WheelSize"].f;
			
			pWheelLB.transform.localScale = new Vector3(tWheelSize, tWheelSize, tWheelSize);
			pWheelLF.transform.localScale = new Vector3(tWheelSize, tWheelSize, tWheelSize);
			pWheelRB.transform.localScale = new Vector3(tWheelSize, tWheelSize, tWheelSize);
			pWheelRF.transform.localScale = new Vector3(tWheelSize, tWheelSize, tWheelSize);
			
			DestroyImmediate(gameObject.transform.FindChild(aCar + "Wheel_LB").transform.GetComponent<MeshFilter>());
			DestroyImmediate(gameObject.transform.FindChild(aCar + "Wheel_LF").transform.GetComponent<MeshFilter>());
			DestroyImmediate(gameObject.transform.FindChild(aCar + "Wheel_RB").transform.GetComponent<MeshFilter>());
			DestroyImmediate(gameObject.transform.FindChild(aCar + "Wheel_RF").transform.GetComponent<MeshFilter>());
			
			DestroyImmediate(gameObject.transform.FindChild(aCar + "Wheel_LB").transform.GetComponent<MeshRenderer>());
			DestroyImmediate(gameObject.transform.FindChild(aCar + "Wheel_LF").transform.GetComponent<MeshRenderer>());
			DestroyImmediate(gameObject.transform.FindChild(aCar + "Wheel_RB").transform.GetComponent<MeshRenderer>());
			DestroyImmediate(gameObject.transform.FindChild(aCar + "Wheel_RF").transform.GetComponent<MeshRenderer>());
			
			gameObject.transform.FindChild(aCar + "Wheel_LB").gameObject.AddComponent<WheelAlignMCar>().CorrespondingCollider = GameObject.Find("WheelCollider_LB").GetComponent<WheelCollider>();
			gameObject.transform.FindChild(aCar + "Wheel_LF").gameObject.AddComponent<WheelAlignMCar>().CorrespondingCollider = GameObject.Find("WheelCollider_LF").GetComponent<WheelCollider>();
			gameObject.transform.FindChild(aCar + "Wheel_RB").gameObject.AddComponent<WheelAlignMCar>().CorrespondingCollider = GameObject.Find("WheelCollider_RB").GetComponent<WheelCollider>();
			gameObject.transform.FindChild(aCar + "Wheel_RF").gameObject.AddComponent<WheelAlignMCar>().CorrespondingCollider = GameObject.Find("WheelCollider_RF").GetComponent<WheelCollider>();
		}
		else
		{
			// The car model's own wheels stay, and skid marks and DestroyCar use them.
			pWheelLB = gameObject.transform.FindChild(aCar + "Wheel_LB").gameObject;
			pWheelLF = gameObject.transform.FindChild(aCar + "Wheel_LF").gameObject;
			pWheelRB = gameObject.transform.FindChild(aCar + "Wheel_RB").gameObject;
			pWheelRF = gameObject.transform.FindChild(aCar + "Wheel_RF").gameObject;
		}
	}
	
	/// <summary>
	/// Counts time while speed is under 2 and the car's up axis is more than about 72.5° from world
	/// up (dot below 0.3). After more than 1 second the checkpoint manager resets the car. At speed
	/// 2 or above the timer neither grows nor clears.
	/// </summary>
	private void UpsideDownCheck()
	{
		if(GameData.carSpeed < 2)
		{
			if(Vector3.Dot(transform.up, Vector3.up) < 0.3f)
			{
				pUpsideDownTime += Time.deltaTime;
				if(pUpsideDownTime > 1)
				{
					Scripts.checkpointManager.ResetCar();
					pUpsideDownTime = 0;
				}
			}
			else
			{
				pUpsideDownTime = 0;
			}
		}
	}
	
	/// <summary>
	/// Position at the previous GetStuckCheck call, seeded in Initialize.
	/// </summary>
	private Vector3 previousPosition;
	/// <summary>
	/// Counts time while the car has moved at most 0.001 since the last call and speed is 1 or
	/// less. A full second of this resets the car, and any movement clears the timer.
	/// </summary>
	private void GetStuckCheck()
	{
		float tPositionDifference =  Vector3.Distance(previousPosition, gameObject.transform.position);
		if (tPositionDifference <= 0.001f && GameData.carSpeed <= 1)
		{
			pGetStuckDownTime += Time.deltaTime;
			if (pGetStuckDownTime >= 1)
			{
				Scripts.checkpointManager.ResetCar();
				pGetStuckDownTime = 0;
			}
		}
		else
		{
			pGetStuckDownTime = 0;
		}
		previousPosition = gameObject.transform.position;
	}
	
	/// <summary>
	/// Turns the first Light under each light dummy on or off to match Data.highDetails;
	/// LightsState covers all of them instead.
	/// </summary>
	public void ToggleLights()
	{
		foreach(Light tLampe in lights)
		{
			tLampe.enabled = Data.highDetails;
		}
	}
	
	/// <summary>
	/// In Unity, reading renderer.material gives this car its own material instance, so the shader
	/// change doesn't reach the shared asset.
	/// </summary>
	public void ToggleCarShaderQuality()
	{
		if(Data.highDetails)
		{
			pCarModel.renderer.material.shader = Shader.Find("Custom/RPCarShader3.0");
		}
		else
		{
			pCarModel.renderer.material.shader = Shader.Find("Specular");
		}
	}
	
	/// <summary>
	/// Zeroes the five car sources once. Next frame UpdateSound sets their volumes again, unless
	/// sound is muted globally or the car is wrecked.
	/// </summary>
	public void MuteSound()
	{
		tEngineLoop.volume = 0.0f;
		tEngineTransmission.volume = 0.0f;
		tEngineIdle.volume = 0.0f;
		tSkidTarmac.volume = 0.0f;
		tSkidOffroad.volume = 0.0f;
	}
	
	/// <summary>
	/// Loads the five ground effects at the car's origin with emission off, and creates four
	/// skid-mark strips at the scene root, each with no open segment. Every particle system then
	/// under the car is tinted with the sun colour darkened by 0.175 per channel: snow and grass
	/// through _TintColor, the rest through _EmisColor. The exhaust effects are built later in
	/// Initialize, so they aren't tinted.
	/// </summary>
	private void BuildWheelParticles()
	{
		pCarDust = Loader.LoadGameObject("Shared", "Effects/CarDust_Prefab");
		pCarDust.transform.parent = gameObject.transform;
		pCarDust.transform.localPosition = Vector3.zero;
		pCarDust.particleSystem.enableEmission = false;
		
		pCarSmoke = Loader.LoadGameObject("Shared", "Effects/CarSmokeTarmac_PS");
		pCarSmoke.transform.parent = gameObject.transform;
		pCarSmoke.transform.localPosition = Vector3.zero;
		pCarSmoke.particleSystem.enableEmission = false;
		
		pCarDirt = Loader.LoadGameObject("Shared", "Effects/CarSmokeDirt_PS");
		pCarDirt.transform.parent = gameObject.transform;
		pCarDirt.transform.localPosition = Vector3.zero;
		pCarDirt.particleSystem.enableEmission = false;
		
		pCarSnow = Loader.LoadGameObject("Shared", "Effects/CarSmokeSnow_PS");
		pCarSnow.transform.parent = gameObject.transform;
		pCarSnow.transform.localPosition = Vector3.zero;
		pCarSnow.particleSystem.enableEmission = false;
		
		pCarGrass = Loader.LoadGameObject("Shared", "Effects/CarSmokeGrass_PS");
		pCarGrass.transform.parent = gameObject.transform;
		pCarGrass.transform.localPosition = Vector3.zero;
		pCarGrass.particleSystem.enableEmission = false;
		
		pSkidMarkObject = new GameObject[4];
		pSkidMarkScript = new Skidmarks[4];
		pSkidMarkLastIndex = new int[4];
		for(int i = 0; i < 4; i++)
		{
			pSkidMarkObject[i] = new GameObject();
			pSkidMarkObject[i].name = "Skidmark";
			pSkidMarkObject[i].AddComponent<MeshFilter>();
			pSkidMarkObject[i].AddComponent<MeshRenderer>();
			pSkidMarkObject[i].renderer.sharedMaterial = Loader.LoadMaterial("Shared", "Effects/Skidmarks_Material");
			pSkidMarkObject[i].AddComponent<Skidmarks>();
			pSkidMarkScript[i] = pSkidMarkObject[i].GetComponent<Skidmarks>();
			pSkidMarkLastIndex[i] = -1;
		}
		
		Color tSunColor = GameObject.Find("SunLight").light.color;
		
		ParticleSystem[] partSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem pSys in partSystems)
		{
			if(pSys.transform.name.Contains("Snow") || pSys.transform.name.Contains("Grass"))
			{
				pSys.renderer.sharedMaterial.SetColor("_TintColor", tSunColor - new Color(0.175f, 0.175f, 0.175f, 0));
			}
			else
			{
				pSys.renderer.sharedMaterial.SetColor("_EmisColor", tSunColor - new Color(0.175f, 0.175f, 0.175f, 0));
			}
		}
	}
	
	/// <summary>
	/// Lays marks while drifting and for the whole FINISHED state. Force is speed × 0.01 capped at
	/// 0.7, so speed 50 gives 0.5. Each point is the visual wheel position lowered by the collider
	/// radius, and each strip continues from its last index.
	/// </summary>
	private void UpdateSkidMarks()
	{
		float force = Mathf.Min(0.7f, GameData.carSpeed * 0.01f);
		Vector3 tWheelColliderChanges = new Vector3(0, pWheelColliderRadius, 0);
		if(pCarDrifting || Scripts.levelScript.levelState == LevelScript.gameState.FINISHED)
		{
			pSkidMarkLastIndex[0] = pSkidMarkScript[0].AddSkidMark(pWheelLB.transform.position - tWheelColliderChanges, Vector3.up, force, pSkidMarkLastIndex[0], pCarGroundType);
			pSkidMarkLastIndex[1] = pSkidMarkScript[1].AddSkidMark(pWheelRB.transform.position - tWheelColliderChanges, Vector3.up, force, pSkidMarkLastIndex[1], pCarGroundType);
			
			pSkidMarkLastIndex[2] = pSkidMarkScript[2].AddSkidMark(pWheelLF.transform.position - tWheelColliderChanges, Vector3.up, force, pSkidMarkLastIndex[2], pCarGroundType);
			pSkidMarkLastIndex[3] = pSkidMarkScript[3].AddSkidMark(pWheelRF.transform.position - tWheelColliderChanges, Vector3.up, force, pSkidMarkLastIndex[3], pCarGroundType);
		}
		else
		{
			// Clearing the indices breaks each strip, so the next drift starts fresh marks instead
			// of bridging the gap.
			pSkidMarkLastIndex[0] = -1;
			pSkidMarkLastIndex[1] = -1;
			pSkidMarkLastIndex[2] = -1;
			pSkidMarkLastIndex[3] = -1;
		}
	}
	
	private void UpdateWheelParticles()
	{
		// The ground type is refreshed here every frame, even while airborne. When grounded above
		// speed 10, the effect matching the ground is turned on, and tarmac smoke also needs a
		// drift. Matching uses Contains, and None turns every effect off.
		pCarGroundType = CurrentStreetMaterial();
		//Check if the car is on ground and driving fast enought for particles
		if(pCarOnGround && GameData.carSpeed > 10)
		{
			if(pCarGroundType.Contains("Tarmac") && pCarDrifting) 
			{
				SetParticleEmitters(pCarSmoke, true);
			}
			else
			{
				SetParticleEmitters(pCarSmoke, false);
			}
			
			if(pCarGroundType.Contains("Sand") ) 
			{
				SetParticleEmitters(pCarDust, true);
			}
			else
			{
				SetParticleEmitters(pCarDust, false);
			}

			
			if(pCarGroundType.Contains("Dirt")) 
			{
				SetParticleEmitters(pCarDirt, true);
			}
			else
			{
				SetParticleEmitters(pCarDirt, false);
			}
			
			if(pCarGroundType.Contains("Grass")) 
			{
				SetParticleEmitters(pCarGrass, true);
			}
			else
			{
				SetParticleEmitters(pCarGrass, false);
			}
			
			if(pCarGroundType.Contains("Snow")) 
			{
				SetParticleEmitters(pCarSnow, true);
			}
			else
			{
				SetParticleEmitters(pCarSnow, false);
			}
		}
		else
		{
			SetParticleEmitters(pCarDust, false);
			SetParticleEmitters(pCarSmoke, false);
			
			SetParticleEmitters(pCarGrass, false);
			SetParticleEmitters(pCarDirt, false);
			SetParticleEmitters(pCarSnow, false);
		}
	}
	
	/// <summary>
	/// Sets emission on the object and on its direct children, each of which must carry a
	/// ParticleSystem.
	/// </summary>
	private void SetParticleEmitters(GameObject aGameObject, bool aBool)
	{
		aGameObject.GetComponent<ParticleSystem>().enableEmission = aBool;
		foreach(Transform child in aGameObject.transform)
		{
			child.gameObject.GetComponent<ParticleSystem>().enableEmission = aBool;
		}
	}
	
	/// <summary>
	/// Casts a ray straight down, up to 100 units, from half a unit above the car's origin against
	/// streetLayerMask, and names the surface from the material of the hit submesh. On Street
	/// materials the texture x coordinate decides: between 0.375 and 0.75 is Tarmac, between 0 and
	/// 0.375 is Dirt, and other values fall through to the checks below. No hit or no match gives
	/// None.
	/// </summary>
	private string CurrentStreetMaterial()
	{
		RaycastHit tHit;
		
		Ray carBottomRay = new Ray(gameObject.transform.position + new Vector3(0, 0.5f, 0), -Vector3.up);
		
		if (Physics.Raycast(carBottomRay, out tHit, 100, streetLayerMask))
		{
			Debug.DrawLine(carBottomRay.origin, tHit.point, Color.red);
			
			int submeshNumber = 0;
			
			int HitMeshChecker = 0;

			// RaycastHit fills triangleIndex and textureCoord only for MeshColliders, and the hit
			// object also needs a MeshFilter here.
			Mesh HitMesh = tHit.collider.gameObject.GetComponent<MeshFilter>().mesh;
			int SubMeshAmount = HitMesh.subMeshCount;
			int[] TriangleAmount = new int[SubMeshAmount];
			for (int i = 0; i < SubMeshAmount; i++)
			{
				TriangleAmount[i] = HitMesh.GetTriangles(i).Length/3;
			}
			// Finds the submesh holding the hit triangle by summing triangle counts. With
			// submeshes of 10 and 20 triangles, index 15 fails against 10, passes against 30, and
			// gives submesh 2, material index 1.
			for(int i = 0; i < SubMeshAmount; i++)
			{
				HitMeshChecker += TriangleAmount[i];
				if (tHit.triangleIndex <= HitMeshChecker-1)
				{
					submeshNumber = i+1;
					break;
				}
			}
			
			string streetMaterial = tHit.transform.GetComponent<MeshRenderer>().materials[submeshNumber - 1].name;
			if(streetMaterial.Contains("Street"))
			{
				if (tHit.textureCoord.x > 0.375f && tHit.textureCoord.x < 0.75f)
				{
					return "Tarmac";
				}
				else if (tHit.textureCoord.x > 0f && tHit.textureCoord.x < 0.375f)
				{
					return "Dirt";
				}
			}
			if(streetMaterial.Contains("DesertSand") || streetMaterial.Contains("JungleBeach"))
			{
				return "Sand";
			}
			if(streetMaterial.Contains("JungleGrass"))
			{
				return "Grass";
			}
			if(streetMaterial.Contains("SnowSnow"))
			{
				return "Snow";
			}
		}
		return "None";
	}
	
	//MANAGE LIGHTS
	private void BuildLights()
	{
		// Collects two front, two rear and two brake light dummies under the car. Front and rear
		// lights are shown only when the current rally stage's Day flag is false. Brake lights
		// start hidden for UpdateBrakeLights.
		frontLights = new List<GameObject>();
		frontLights.Add(GenericFunctionsScript.FindChild(gameObject, car + "FrontLight1_Dummy"));
		frontLights.Add(GenericFunctionsScript.FindChild(gameObject, car + "FrontLight2_Dummy"));
		rearLights = new List<GameObject>();
		rearLights.Add(GenericFunctionsScript.FindChild(gameObject, car + "RearLight1_Dummy"));
		rearLights.Add(GenericFunctionsScript.FindChild(gameObject, car + "RearLight2_Dummy"));
		brakeLights = new List<GameObject>();
		brakeLights.Add(GenericFunctionsScript.FindChild(gameObject, car + "BrakeLight1_Dummy"));
		brakeLights.Add(GenericFunctionsScript.FindChild(gameObject, car + "BrakeLight2_Dummy"));

		bool dayTime = Data.Shared["RallyStages"].d["RallyStage" + Data.rallyStage].d["Day"].b;
		
		foreach(GameObject frontLight in frontLights)
		{
			lights.Add(frontLight.GetComponentInChildren<Light>());
			frontLight.SetActive(!dayTime);
		}
		foreach(GameObject rearLight in rearLights)
		{
			lights.Add(rearLight.GetComponentInChildren<Light>());
			rearLight.SetActive(!dayTime);
		}
		foreach(GameObject brakeLight in brakeLights)
		{
			lights.Add(brakeLight.GetComponentInChildren<Light>());
			brakeLight.SetActive(false);
		}
	}
	
	/// <summary>
	/// Turns every Light component under all six dummies on or off, where ToggleLights covers one
	/// per dummy. The dummies' own active state is left as it is.
	/// </summary>
	public void LightsState(bool aState)
	{
		foreach(GameObject frontLight in frontLights)
		{
			Light[] tempLights = frontLight.GetComponentsInChildren<Light>();
			foreach(Light templight in tempLights)
			{
				templight.enabled = aState;
			}
		}
		foreach(GameObject rearLight in rearLights)
		{
			Light[] tempLights = rearLight.GetComponentsInChildren<Light>();
			foreach(Light templight in tempLights)
			{
				templight.enabled = aState;
			}
		}
		foreach(GameObject brakeLight in brakeLights)
		{
			Light[] tempLights = brakeLight.GetComponentsInChildren<Light>();
			foreach(Light templight in tempLights)
			{
				templight.enabled = aState;
			}
		}
	}
	
	/// <summary>
	/// Shows the brake light objects while verticalInput is negative, which covers both braking and
	/// reversing.
	/// </summary>
	private void UpdateBrakeLights()
	{
		if(pCarDestroyed) return;
		
		bool tState = verticalInput < 0 ? true : false;
		
		foreach(GameObject tBrakeLight in brakeLights)
		{
			tBrakeLight.SetActive(tState);
		}
	}
	
	/// <summary>
	/// Uses the controller name stored in Data.controller.
	/// </summary>
	public void AddController()
	{
		AddController(Data.controller);
	}
	/// <summary>
	/// Replaces the current controller: destroys the old one, adds the component named Car +
	/// aController by string and initializes it. Names other than TouchInput, TiltInput and
	/// KeyboardInput fall back to TouchInput. The as cast yields null if the added component isn't
	/// a CarController.
	/// </summary>
	public void AddController(string aController)
	{
		Debug.Log ("[CarScript] AddController(). Controller was: " + aController);
		
		if (controller != null)
		{
			controller.Destroy();
		}
		
		List<string> tControllers = new List<string>()
		{
			"TouchInput",
			"TiltInput",
			"KeyboardInput"
		};
		if(!(tControllers.Contains(aController)))
		{
			Debug.Log ("No such controller exists. Controller was: " + aController);
			Debug.Log ("Reverting to 'TouchInput'");
			aController = "TouchInput";
		}
		
    	controller = gameObject.AddComponent ("Car" + aController) as CarController;
		controller.Initialize();
		
		Debug.Log ("[CarScript] AddController(). controller component was: " + controller);
    }
	
	public void ActivateInput()
	{
		controller.ActivateInput();
	}
	
	public void DeactivateInput()
	{
		controller.DeactivateInput();
	}
	
	/// <summary>
	/// Sets mute on every AudioSource on the car. UpdateSound keeps computing volumes, but nothing
	/// is heard.
	/// </summary>
	public void MuteSound(bool aState)
	{
		AudioSource[] tSounds = gameObject.GetComponents<AudioSource>();
		
		foreach(AudioSource sound in tSounds)
		{
			sound.mute = aState;
		}
	}
	
	/// <summary>
	/// Steps of the nitro countdown in UpdateNitroState, in order; TERMINAL ends in DestroyCar.
	/// </summary>
	public enum nitroStateENUM
	{
		NORMAL = 0,
		WARNING = 1,
		CRITICAL = 2,
		TERMINAL = 3
	}
}

using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// What the player car does, run on the example's scene as the level joins the game's classes.
/// </summary>
public class CarTests : RaceTest
{
	[Fact]
	public void SetUpLoadsTheCarFromTheDataAndBuildsItsParts()
	{
		Race("KeyboardInput", "Giant", 4, 8);
		// The car's five audio sources are checked in order, because the level tests index them by
		// position: 0 is the engine, 1 idle, 3 skid and 4 rough skid.
		Assert.Equal(210f, pCar.EngineTorque);
		Assert.Equal(28f, pCar.MaxVelocity);
		Assert.Equal(11, pCar.EngineTorqueTable.Length);
		Assert.Equal(new[] { "GiantEngine", "GiantIdle", "CarEngineTestTransmission", "Skid", "SkidRough" }, pCar.GetComponents<AudioSource>().Select(tSource => tSource.clip.name));
		Assert.Equal(0.4f, pCar.RearLeftWheelCollider.radius);
		Assert.Equal(2, pCar.GetComponents<AntiRollBarMCar>().Length);
		Assert.Equal(4, pCar.GetComponentsInChildren<WheelAlignMCar>().Length);
		Assert.Equal(4, Object.FindObjectsOfType<Skidmarks>().Length);
		Assert.Equal(0.8f, pCar.GetComponentInChildren<CharacterShadow>().lightness);
		Assert.Equal(3.5f, GameObject.Find("ShadowBlob").GetComponent<Projector>().orthographicSize);
		Assert.IsType<CarKeyboardInput>(pCar.controller);
		Assert.Contains(" lights=on", pScene.Status());

		Race("KeyboardInput", "Chisai", 1, 2);
		Assert.Equal(140f, pCar.EngineTorque);
		Assert.Contains(" lights=off", pScene.Status());
	}

	[Fact]
	public void DrivingTurnsInputIntoTorqueBrakesAndSteering()
	{
		Race();
		pScene.Run("100 UpArrow");
		Assert.True(pCar.RearLeftWheelCollider.motorTorque > 0);
		Assert.True(pCar.EngineRPM > 0);
		Assert.True(GameData.carSpeed > 20);
		Assert.True(pCar.transform.position.z > 0);
		// The motion blur threshold scales with speed; at a speed of 45 it is 45 / 450 × 12 = 1.2.
		Assert.Equal(GameData.carSpeed / 450f * 12f, pCar.GetMotionBlurThreshold());
		// The wheels roll, and the shadow caster stays between the sun and the car.
		Assert.NotEqual(0f, GameObject.Find("MuleWheel_LB").transform.localRotation.x);
		Transform tSun = GameObject.Find("SunLight").transform;
		// The shadow projector sits 2.5 units back along the sun's direction from the car, checked
		// to three decimals.
		Assert.Equal(0f, Vector3.Distance(pCar.transform.position - tSun.forward * 2.5f, GameObject.Find("ShadowProjector").transform.position), 3);

		pScene.Run("2 DownArrow LeftArrow");
		Assert.Equal(100f, pCar.FrontLeftWheelCollider.brakeTorque);
		Assert.True(pCar.FrontLeftWheelCollider.motorTorque < 0);
		Assert.True(pCar.FrontLeftWheelCollider.steerAngle < 0);

		// In the air the rpm follows the throttle.
		pScene.Run("1 UpArrow air");
		Assert.Equal(pCar.MaxEngineRPM, pCar.EngineRPM);
	}

	[Fact]
	public void VirtualBrakePedalSlowsACarRollingForwardWithoutThrottle()
	{
		Race();
		pScene.Run("100 UpArrow");
		pScene.Run("3");
		float tSpeed = pCar.rigidbody.velocity.z;
		pScene.Run("1");
		// With no input, one frame takes exactly 2 off the forward speed.
		Assert.Equal(tSpeed - 2f, pCar.rigidbody.velocity.z, 3);
	}

	[Fact]
	public void GearsShiftUpOnHighRpmAndDownOnLowRpm()
	{
		Race();
		pScene.Run("250 UpArrow");
		Assert.True(pCar.CurrentGear >= 1);
		// Second gear keeps five sixths of the table's torque: 0.3 × 160 × 5/6 at 1507 rpm.
		Assert.Equal(40f, pCar.RearLeftWheelCollider.motorTorque, 3);
		Assert.Contains("ExhaustShift_PS", pScene.Status());
		pScene.Run("100");
		Assert.Equal(0, pCar.CurrentGear);
	}

	[Fact]
	public void TheCarIsFrozenBeforeTheRaceAndBrakedAfterTheFinish()
	{
		// The scene is built directly rather than through Race(), so the level is still in its
		// countdown.
		pScene = new Scene("Mule", 1, "KeyboardInput", 1);
		pCar = pScene.carScript;
		pScene.Run("100 UpArrow");
		Assert.Equal(LevelScript.gameState.COUNTDOWN, Scripts.levelScript.levelState);
		Assert.Equal(Vector3.zero, pCar.transform.position);
		Assert.Equal(0f, pCar.controller.verticalInput);

		// These frames wait out the countdown before driving.
		pScene.Run("51");
		pScene.Run("100 UpArrow");
		pScene.Run("20 UpArrow LeftShift");
		pScene.Run("1 UpArrow LeftShift finish");
		// Crossing the finish brakes the rear wheels and clears nitro, and holding the nitro key
		// no longer starts its sound.
		Assert.Equal(200f, pCar.RearLeftWheelCollider.brakeTorque);
		Assert.Equal(0f, pCar.RearLeftWheelCollider.motorTorque);
		Assert.Equal(0f, GameData.nitroPercentage);
		Assert.False(pCar.pCarBoosting);
		Assert.DoesNotContain("NitroStart", Sounds());
	}

	[Fact]
	public void BrakeCarHoldsTheRearWheelsAndClearsNitro()
	{
		Race();
		pScene.Run("100 UpArrow");
		pScene.Run("20 UpArrow LeftShift");
		pCar.BrakeCar();
		Assert.Equal(200f, pCar.RearRightWheelCollider.brakeTorque);
		Assert.Equal(0f, pCar.FrontRightWheelCollider.motorTorque);
		Assert.Equal(0f, GameData.nitroPercentage);
		Assert.False(pCar.pCarBoosting);
	}

	[Fact]
	public void ADriftPushesSidewaysAndEndsOnTheHudAndInMedalSix()
	{
		Race();
		pScene.Run("100 UpArrow");
		pScene.Run("50 UpArrow Space LeftArrow");
		Assert.True(pCar.pCarDrifting);
		Assert.Equal(1f, GameData.driftPercentage);
		// Drifting drops the rear forward grip to 20. It blends back above 200 once the drift
		// fades.
		Assert.Equal(20f, pCar.RearLeftWheelCollider.forwardFriction.extremumValue);

		pScene.Run("2 UpArrow");
		Assert.False(pCar.pCarDrifting);
		int tDistance = int.Parse(GameObject.Find("PickUpText").GetComponent<TextMesh>().text.Replace("Drift ", ""));
		Assert.True(tDistance > 5);
		// The medal keeps its best value, so it holds at least this drift's distance.
		Assert.True(GameData.medalProgression["Medal6"].i >= tDistance);

		// The grip blends back as the drift percentage fades.
		pScene.Run("50 UpArrow");
		Assert.True(GameData.driftPercentage < 0.8f);
		Assert.True(pCar.RearLeftWheelCollider.forwardFriction.extremumValue > 200f);

		// A car that keeps its model's own wheels lays the marks under them.
		Data.Shared["Car"].d["Mule"].d["Wheel"].s = "none";
		// The shared car data is put back even if the race throws, so the other tests keep the
		// Offroad wheels.
		try
		{
			Race();
			pScene.Run("100 UpArrow");
			pScene.Run("10 UpArrow Space LeftArrow");
		}
		finally
		{
			Data.Shared["Car"].d["Mule"].d["Wheel"].s = "Offroad";
		}
		Assert.True(pScene.SkidMarks() > 0);
	}

	[Fact]
	public void NitroBuildsUpRaisesTheSpeedCapAndEndsInMedalSeven()
	{
		Race();
		pScene.Run("100 UpArrow");
		pScene.Run("5 UpArrow LeftShift");
		Assert.Contains("NitroStart", Sounds());
		pScene.Run("55 UpArrow LeftShift");
		Assert.True(pCar.pCarBoosting);
		// Nitro builds about one percent a frame: 60 held frames read 0.59 here, and 50 read 0.49
		// in the speed-cap test.
		Assert.Equal(0.59f, GameData.nitroPercentage, 2);
		Assert.Contains("ExhaustNitro_PS", pScene.Status());

		pScene.Run("2 UpArrow");
		Assert.StartsWith("Nitro ", GameObject.Find("PickUpText").GetComponent<TextMesh>().text);
		Assert.True(GameData.medalProgression["Medal7"].i > 0);
	}

	[Fact]
	public void TheSpeedCapEasesFromMaxVelocityTowardMaxNitroVelocity()
	{
		Race();
		// The squared limits are set by hand alongside the limits: 10² = 100 and 12² = 144.
		pCar.MaxVelocity = 10f;
		pCar.sqrMaxVelocity = 100f;
		pCar.MaxNitroVelocity = 12f;
		pCar.sqrMaxNitroVelocity = 144f;
		pScene.Run("100 UpArrow");
		Assert.InRange(pCar.rigidbody.velocity.magnitude, 10f, 10.2f);
		pScene.Run("50 UpArrow LeftShift");
		Assert.Equal(0.49f, GameData.nitroPercentage, 2);
		// With nitro near 0.49, the cap sits about halfway between 10 and 12: 10 + 0.49 × 2 ≈ 11.
		Assert.InRange(pCar.rigidbody.velocity.magnitude, 10.8f, 11.2f);
	}

	[Fact]
	public void HoldingFullNitroOverheatsThroughEachStateAndBlowsTheCarUp()
	{
		Race();
		int tBlownUp = GameData.medalProgression["Medal8"].i;
		pScene.Run("100 UpArrow");
		var tStates = new System.Collections.Generic.List<CarScriptMCar.nitroStateENUM>();
		bool tWarned = false;
		// The frame cap ends the loop even if the car never blows up.
		while(!pCar.pCarDestroyed && pScene.frame < 1000)
		{
			pScene.Run("1 UpArrow LeftShift");
			tStates.Add(pCar.nitroState);
			// The warning is collected across frames, because it need not show on the last one.
			tWarned |= pScene.Status().Contains("+WARNING") && Sounds().Contains("Warning");
		}
		// Distinct keeps the order of first appearance, so this also checks the order of the
		// states.
		Assert.Equal(new[] { CarScriptMCar.nitroStateENUM.NORMAL, CarScriptMCar.nitroStateENUM.WARNING, CarScriptMCar.nitroStateENUM.CRITICAL, CarScriptMCar.nitroStateENUM.TERMINAL }, tStates.Distinct().Take(4));
		Assert.True(pCar.pCarDestroyed);
		Assert.Equal(LevelScript.gameState.DESTROYED, Scripts.levelScript.levelState);
		Assert.Equal(tBlownUp + 1, GameData.medalProgression["Medal8"].i);
		Assert.True(tWarned);
		Assert.Contains("Explosion1", Sounds());
		Assert.Contains("FireLoop", Sounds());
		Assert.Empty(pCar.GetComponentsInChildren<WheelAlignMCar>());
		Assert.Null(GameObject.Find("MuleWheel_LB").transform.parent);
		Assert.Null(GameObject.Find("MuleDebris0").transform.parent);
		Assert.Null(pCar.transform.FindChild("MuleFrontLight1_Dummy"));
		Assert.Null(pScene.ground.GetComponent<MeshCollider>().material);
		Assert.Equal(0f, pCar.controller.verticalInput);

		// The loose wheel is gone 300 frames after the explosion.
		pScene.Run("300");
		Assert.Null(GameObject.Find("MuleWheel_LB"));
	}
}

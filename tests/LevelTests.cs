/*
 * Drives the example scene through RaceTest's Race, which starts a race with the Mule on track 1,
 * then feeds scripted steps to pScene.Run and checks the car and managers against them. Each Run
 * string starts with a count, followed by held keys and commands such as ground:, hit:, touch:,
 * tilt:, data: or call:. The facts cover engine audio, ground detection and its effects, flipping
 * and resetting, crashes, lights and shaders, input controllers, medals and looping sounds.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Sound, ground, reset, crash, lights and controllers of the player car, and the level's managers
/// that they rest on, on the example's scene.
/// </summary>
public class LevelTests : RaceTest
{
	[Fact]
	public void EngineSoundFollowsRpmAndSpeedAndGlidesBetweenVolumes()
	{
		Race();
		AudioSource[] tSources = pCar.GetComponents<AudioSource>();
		pScene.Run("100 UpArrow");
		float tRpm = pCar.EngineRPM;
		pScene.Run("1 UpArrow");
		// Pitch is (rpm / max + 0.1) * 1.6, so at the maximum rpm it would reach 1.76.
		Assert.Equal((tRpm / pCar.MaxEngineRPM + 0.1f) * 1.6f, tSources[0].pitch, 3);
		Assert.Equal(0f, tSources[1].volume, 1);

		// The volume glides, keeping 99% of its value each frame: up toward full on the throttle
		// (after the quieter countdown), then down toward half off it.
		float tVolume = tSources[0].volume;
		Assert.InRange(tVolume, 0.2f, 0.34f);
		// No key is held, so the volume glides toward 0.5. Each frame moves it by 1% of the gap,
		// at most about 0.003 from 0.2, so three frames stay within 0.01.
		pScene.Run("3");
		Assert.True(GameData.carSpeed > 10);
		Assert.InRange(tSources[0].volume, tVolume - 0.01f, tVolume + 0.01f);

		pScene.Run("20 UpArrow Space");
		Assert.Equal(2f, tSources[3].volume);
		Assert.Equal(0f, tSources[4].volume);
		// Only the fifth source depends on the ground: it stays silent on the default ground and
		// rises to 2 on JungleGrass at u 0.5, which the theory below maps to Grass.
		pScene.Run("2 UpArrow Space ground:JungleGrass,0.5");
		Assert.Equal(2f, tSources[4].volume);

		pScene.Run("1 UpArrow data:muteAllSound,true");
		Assert.All(tSources, tSource => Assert.Equal(0f, tSource.volume));
		// The flag is cleared so that the next checks test MuteSound on its own.
		Data.muteAllSound = false;
		pCar.MuteSound(true);
		Assert.All(tSources, tSource => Assert.True(tSource.mute));
		pScene.Run("1 UpArrow");
		// The parameterless call itself sets every volume to zero, because the frame that just ran
		// had the throttle held.
		pCar.MuteSound();
		Assert.All(tSources, tSource => Assert.Equal(0f, tSource.volume));
	}

	/// <summary>
	/// On GreenStreet the u coordinate picks the type: 0.2 gives Dirt, 0.5 gives Tarmac and 0.9
	/// gives None.
	/// </summary>
	[Theory]
	[InlineData("GreenStreet_Material", 0.5f, "Tarmac")]
	[InlineData("GreenStreet_Material", 0.2f, "Dirt")]
	[InlineData("GreenStreet_Material", 0.9f, "None")]
	[InlineData("DesertSand_Material", 0.9f, "Sand")]
	[InlineData("JungleBeach_Material", 0.2f, "Sand")]
	[InlineData("JungleGrass_Material", 0.5f, "Grass")]
	[InlineData("SnowSnow_Material", 0.5f, "Snow")]
	[InlineData("Rock_Material", 0.5f, "None")]
	public void TheGroundTypeComesFromTheMaterialAndTextureCoordinate(string aMaterial, float aU, string aGround)
	{
		Race();
		// The invariant culture writes "0.5", not "0,5", whose comma would split the command's
		// arguments.
		pScene.Run("1 ground:" + aMaterial + "," + aU.ToString(System.Globalization.CultureInfo.InvariantCulture));
		Assert.Equal(aGround, pCar.pCarGroundType);
	}

	[Fact]
	public void GroundParticlesAndSkidMarksMatchTheGround()
	{
		Race();
		pScene.Run("100 UpArrow ground:DesertSand,0.5");
		Assert.Contains("CarDust_Prefab", pScene.Status());

		pScene.Run("20 UpArrow Space ground:Street,0.5");
		Assert.Contains("CarSmokeTarmac_PS", pScene.Status());
		int tMarks = pScene.SkidMarks();
		// Twenty drift frames must leave at least 60 marks.
		Assert.True(tMarks >= 4 * 15);
		pScene.Run("5 UpArrow Space");
		Assert.True(pScene.SkidMarks() > tMarks);

		// A new drift starts new strips: its first sections join nothing.
		pScene.Run("2 UpArrow");
		tMarks = pScene.SkidMarks();
		pScene.Run("3 UpArrow Space");
		// The first three frames of a drift add no marks; the fourth adds four.
		Assert.Equal(tMarks, pScene.SkidMarks());
		pScene.Run("1 UpArrow Space");
		Assert.Equal(tMarks + 4, pScene.SkidMarks());
		tMarks = pScene.SkidMarks();

		// At u 0.9 the ground is None, so drifting adds no marks.
		pScene.Run("20 UpArrow Space ground:Street,0.9");
		Assert.Equal(tMarks, pScene.SkidMarks());
	}

	[Fact]
	public void AnUpsideDownCarIsPutBackAtTheCheckpointAfterASecond()
	{
		Race();
		pScene.Run("100 UpArrow");
		pScene.Run("1 flip");
		// After 45 frames upside down the car has not yet been reset.
		pScene.Run("45");
		Assert.True(Vector3.Dot(pCar.transform.up, Vector3.up) < 0);
		pScene.Run("10");
		Assert.Equal(1f, Vector3.Dot(pCar.transform.up, Vector3.up), 3);
		// The start checkpoint is near the origin.
		Assert.True(pCar.transform.position.magnitude < 1);
	}

	[Fact]
	public void ResetCarPutsTheCarUprightAndAtRestAtTheLastCheckpoint()
	{
		Race();
		pScene.Run("100 UpArrow");
		// The checkpoint is moved, so ResetCar must read its current position.
		Transform tCheckpoint = GameObject.Find("Checkpoint").transform;
		tCheckpoint.position = new Vector3(5, 0, 50);
		// A 170 degree roll leaves the car almost upside down.
		pCar.transform.rotation = Quaternion.Euler(0, 0, 170);
		Scripts.checkpointManager.ResetCar();
		Assert.Equal(new Vector3(5, 0, 50), pCar.transform.position);
		Assert.Equal(1f, Vector3.Dot(pCar.transform.up, Vector3.up), 3);
		Assert.Equal(Vector3.zero, pCar.rigidbody.velocity);
	}

	[Fact]
	public void AHardCollisionCrashesWithSparksAndAHarderOneBreaksGlass()
	{
		Race();
		pScene.Run("1 hit:20");
		Assert.Contains(Sounds(), tSound => tSound.StartsWith("Crash") && tSound != "CrashGlass");
		Assert.DoesNotContain("CrashGlass", Sounds());
		Assert.Contains("CollisionSparks_PS", pScene.Status());

		pScene.Run("1 hit:40");
		Assert.Contains("CrashGlass", Sounds());

		// The car's own parts are skipped.
		pScene.Run("60");
		GameObject tPart = new GameObject("MuleBumper");
		// The relative velocity of 40 matches the hit that broke glass, and the part's name
		// carries the default car's name.
		pCar.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = tPart.AddComponent<BoxCollider>(), relativeVelocity = new Vector3(0, 0, 40), contacts = new ContactPoint[1] });
		Assert.DoesNotContain(Sounds(), tSound => tSound.StartsWith("Crash"));
	}

	[Fact]
	public void BrakeLightsFollowBrakingAndTheLightsCanBeSwitched()
	{
		Race();
		pScene.Run("3 DownArrow");
		Assert.Contains("brakelights=on", pScene.Status());
		pScene.Run("3");
		Assert.Contains("brakelights=off", pScene.Status());

		Light[] tLights = pCar.GetComponentsInChildren<Light>();
		Assert.Equal(6, tLights.Length);
		// The lights start on, so the toggle switches all six off.
		pCar.ToggleLights();
		Assert.All(tLights, tLight => Assert.False(tLight.enabled));
		pCar.LightsState(true);
		Assert.All(tLights, tLight => Assert.True(tLight.enabled));

		// With highDetails false the toggle picks Specular; with it true, the custom shader.
		pCar.ToggleCarShaderQuality();
		Assert.Equal("Specular", pCar.pCarModel.renderer.material.shader.name);
		Data.highDetails = true;
		pCar.ToggleCarShaderQuality();
		Assert.Equal("Custom/RPCarShader3.0", pCar.pCarModel.renderer.material.shader.name);
		Data.highDetails = false;
	}

	[Fact]
	public void TouchAreasAndTiltDriveTheCar()
	{
		Race("TouchInput");
		Assert.IsType<CarTouchInput>(pCar.controller);
		// Two lower touches set steering and throttle to ±1. The pair at y 0.8 and x 0.6 and 0.9
		// holds drift and nitro.
		pScene.Run("2 touch:0.9,0.2 touch:0.1,0.5");
		Assert.Equal(new[] { -1f, 1f, 0f, 0f }, Inputs());
		pScene.Run("2 touch:0.6,0.2 touch:0.3,0.5");
		Assert.Equal(new[] { 1f, -1f, 0f, 0f }, Inputs());
		pScene.Run("2 touch:0.6,0.8 touch:0.9,0.8");
		Assert.Equal(new[] { 0f, 0f, 1f, 1f }, Inputs());

		pScene.Run("1 call:AddController,TiltInput");
		Assert.IsType<CarTiltInput>(pCar.controller);
		// The tilt of 0.5 replaces touch steering, while the touches still give throttle 1.
		pScene.Run("2 tilt:0.5 touch:0.1,0.5 touch:0.9,0.2");
		Assert.Equal(new[] { 0.5f, 1f, 0f, 0f }, Inputs());
		Assert.True(pCar.FrontLeftWheelCollider.steerAngle > 0);
		// AddController replaces the controller, not adds one.
		Assert.Single(pCar.GetComponents<CarController>());
	}

	private float[] Inputs()
	{
		// The order is steering, throttle, drift, nitro, as the arrays above expect.
		return new[] { pCar.horizontalInput, pCar.verticalInput, pCar.driftInput, pCar.nitroInput };
	}

	[Fact]
	public void AnUnknownControllerFallsBackToTouchAndInputCanBeSwitchedOff()
	{
		Race();
		pScene.Run("1 call:AddController,NoSuchInput");
		Assert.IsType<CarTouchInput>(pCar.controller);

		pScene.Run("1 call:DeactivateInput");
		pScene.Run("5 touch:0.9,0.2");
		Assert.Equal(0f, pCar.RearLeftWheelCollider.motorTorque);
		// Input is reactivated within the same step, and torque is positive after five frames.
		pScene.Run("5 touch:0.9,0.2 call:ActivateInput");
		Assert.True(pCar.RearLeftWheelCollider.motorTorque > 0);
	}

	[Fact]
	public void AMedalKeepsItsBestValue()
	{
		Race();
		// Adding 100 makes this value a new best whatever the saved one is.
		int tBest = GameData.medalProgression["Medal7"].i + 100;
		Scripts.medalsManager.UpdateMedal(7, tBest);
		Scripts.medalsManager.UpdateMedal(7, tBest - 50);
		Assert.Equal(tBest, GameData.medalProgression["Medal7"].i);
	}

	[Fact]
	public void SoundsStopByNameAndLoopUntilStopped()
	{
		Race();
		// A count of -1 loops until StopSound; a count of 1 plays once.
		Scripts.audioManager.PlaySFX("Effects/FireLoop", 0.5f, -1);
		Scripts.audioManager.PlaySFX("Vehicles/NitroStart");
		Scripts.audioManager.PlaySFX("Effects/Crash1", 1f, 1);
		pScene.Run("60");
		// Skip(5) leaves the sounds PlaySFX started. By 60 frames NitroStart has ended, and by 110
		// Crash1 has ended too.
		Assert.Equal(new[] { "FireLoop", "Crash1" }, Sounds().Skip(5));
		pScene.Run("50");
		Assert.Equal(new[] { "FireLoop" }, Sounds().Skip(5));
		Scripts.audioManager.StopSound("FireLoop");
		Assert.Empty(Sounds().Skip(5));
	}
}

/*
 * At Awake picks a profile for the running platform and writes its brightness, contrast and
 * saturation into the shader properties of the sprite and skybox materials, skipping any material
 * left unset.
 */
using UnityEngine;
using System;

public class PlatformManager : MonoBehaviour {
	public Material materialSprites;
	public Material materialSkybox;
	public PlatformProfile defaultProfile;
	public PlatformProfile[] platformProfiles;

	[Serializable]
	public class PlatformProfile {
		public RuntimePlatform platform;
		public float brightness = 1.0f;
		public float contrast = 1.0f;
		public float saturation = 1.0f;
	}

	// Use this for initialization
	void Awake () {
		adjustShaders();
	}
	// Update is called once per frame
	void Update () {
	}
	private PlatformProfile getProfile() {
		RuntimePlatform platform = Application.platform;
		// The first profile listing the current platform wins; otherwise defaultProfile is used.
		foreach(PlatformProfile p in platformProfiles) {
			if(platform == p.platform) {
				return p;
			}
		}
		return defaultProfile;
	}
	private void adjustShaders() {
		PlatformProfile targetProfile = getProfile();

		if(null != materialSprites) {
			adjustMaterialToProfile(materialSprites, targetProfile);
		}
		if(null != materialSkybox) {
			adjustMaterialToProfile(materialSkybox, targetProfile);
		}
	}
	private void adjustMaterialToProfile(Material mat, PlatformProfile prf) {
		mat.SetFloat("_BrightnessAmount", prf.brightness);
		mat.SetFloat("_ContrastAmount", prf.contrast);
		mat.SetFloat("_SaturationAmount", prf.saturation);
	}
}

/*
 * Holds the scene's audio mixer and its groups as inspector-set references, one per sound
 * category. It silences or restores voice-over playback through the mixer's exposed "VoiceOverVol"
 * parameter.
 */
using UnityEngine;
using UnityEngine.Audio;
using System;


public class MasterMixer : SingletonMonoBehaviour<MasterMixer, DontCreateOnRequest> {

	[System.Serializable]
	public class GroupList{
		public AudioMixerGroup master;
		public AudioMixerGroup ship;
		public AudioMixerGroup ship_engines;
		public AudioMixerGroup ship_combat;
		public AudioMixerGroup ui;
		public AudioMixerGroup ui_buttons;
		public AudioMixerGroup ui_environments;
		public AudioMixerGroup music;
		public AudioMixerGroup vo;
		public AudioMixerGroup cutscenes;
		public AudioMixerGroup cutscenes_background;
	}

	public AudioMixer mixer;
	public GroupList groups;

	public void muteVoiceOvers(){
		// Pins the exposed parameter at -80 dB, overriding the active snapshot's value until
		// unmuteVoiceOvers clears it.
		mixer.SetFloat("VoiceOverVol",-80f);
	}

	public void unmuteVoiceOvers(){
		mixer.ClearFloat("VoiceOverVol");
	}

}

/*
 * Plays the game's spoken call-outs and card sounds by loading every clip from Resources in Awake
 * and exposing itself through the static Instance. Callers pass a list of Sound values, or their
 * string forms, to PlaySounds. PlaySounds maps each value to a clip and starts a coroutine per
 * clip so the clips play one after another. The private endTime is shared across calls, so a new
 * batch is queued behind whatever an earlier batch is still playing. The static Mute flag lives in
 * PlayerPrefs and is checked again at the moment each clip would start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class SoundManager : MonoBehaviour {
	public static SoundManager Instance;

	/// <summary>
	/// Setting Mute both stores the flag in PlayerPrefs, so it survives restarts, and pauses
	/// AudioListener, which also silences audio already playing.
	/// </summary>
	public static bool Mute {
		set {
			if (value) {
				PlayerPrefs.SetInt("Mute", 1);
				AudioListener.pause = true;
			} else {
				PlayerPrefs.SetInt("Mute", 0);
				AudioListener.pause = false;
			}
		}

		get {
			// GetInt returns 0 for a missing key, so Mute reads false until it is first set.
			return PlayerPrefs.GetInt("Mute") == 1;
		}
	}

	public AudioClip sira;
	public AudioClip project_50;
	public AudioClip project_100;
	public AudioClip project_400;
	public AudioClip baloot;
	public AudioClip sun;
	public AudioClip clubs;
	public AudioClip diamonds;
	public AudioClip hearts;
	public AudioClip spades;
	public AudioClip sndDouble;
	public AudioClip awal;
	public AudioClip thany;
	public AudioClip hokom;
	public AudioClip ashkal;
	public AudioClip waraq;
	public AudioClip pass;
	public AudioClip pass2;
	public AudioClip ding;
	public AudioClip card;
	public AudioClip ika;
	public AudioClip beforeyou;
	public AudioClip four;
	public AudioClip gahwaa;
	public AudioClip hokom2;
	public AudioClip three;
	public AudioClip turntosun;
	public AudioClip hokomopen;
	public AudioClip hokomclose;
	public AudioClip cardFlip;

	public List<AudioClip> cardSounds = new List<AudioClip>();

	/// <summary>
	/// Wall-clock time at which the last clip queued so far should finish. Its default lies in the
	/// past, so the first PlaySounds call gets a zero starting wait.
	/// </summary>
	private DateTime endTime;

	void Awake () {
		// A second instance only logs an error; it still takes over Instance on the next line.
		if (Instance != null) {
			Debug.LogError("Multiple instances of SoundManager!");
		}

		Instance = this;

		// Voice-specific clips come from ar/<voiceActor>/<name>. Resources.Load returns null for a
		// missing path, and the as cast gives null for a non-audio asset.
		string voiceActor = Config.GetVoiceActor();

		project_50 = Resources.Load("ar/" + voiceActor + "/50") as AudioClip;
		project_100 = Resources.Load("ar/" + voiceActor + "/100") as AudioClip;
		project_400 = Resources.Load("ar/" + voiceActor + "/400") as AudioClip;
		ashkal = Resources.Load("ar/" + voiceActor + "/ashkal") as AudioClip;
		awal = Resources.Load("ar/" + voiceActor + "/awal") as AudioClip;
		baloot = Resources.Load("ar/" + voiceActor + "/baloot") as AudioClip;
		beforeyou = Resources.Load("ar/" + voiceActor + "/beforeyou") as AudioClip;
		clubs = Resources.Load("ar/" + voiceActor + "/clubs") as AudioClip;
		diamonds = Resources.Load("ar/" + voiceActor + "/diamonds") as AudioClip;
		sndDouble = Resources.Load("ar/" + voiceActor + "/double") as AudioClip;
		four = Resources.Load("ar/" + voiceActor + "/four") as AudioClip;
		gahwaa = Resources.Load("ar/" + voiceActor + "/gahwaa") as AudioClip;
		hearts = Resources.Load("ar/" + voiceActor + "/hearts") as AudioClip;
		hokom = Resources.Load("ar/" + voiceActor + "/hokom") as AudioClip;
		hokom2 = Resources.Load("ar/" + voiceActor + "/hokom2") as AudioClip;
		hokomclose = Resources.Load("ar/" + voiceActor + "/hokomclose") as AudioClip;
		hokomopen = Resources.Load("ar/" + voiceActor + "/hokomopen") as AudioClip;
		ika = Resources.Load("ar/" + voiceActor + "/ika") as AudioClip;
		pass = Resources.Load("ar/" + voiceActor + "/pass") as AudioClip;
		pass2 = Resources.Load("ar/" + voiceActor + "/pass2") as AudioClip;
		sira = Resources.Load("ar/" + voiceActor + "/sira") as AudioClip;
		spades = Resources.Load("ar/" + voiceActor + "/spades") as AudioClip;
		sun = Resources.Load("ar/" + voiceActor + "/sun") as AudioClip;
		thany = Resources.Load("ar/" + voiceActor + "/thany") as AudioClip;
		three = Resources.Load("ar/" + voiceActor + "/three") as AudioClip;
		turntosun = Resources.Load("ar/" + voiceActor + "/turntosun") as AudioClip;
		waraq = Resources.Load("ar/" + voiceActor + "/waraq") as AudioClip;

		ding = Resources.Load("common/ding") as AudioClip;
		card = Resources.Load("common/card") as AudioClip;
		// card15 is kept apart for flips; the loop below fills cardSounds with card1 to card14
		// only.
		cardFlip = Resources.Load("common/card15") as AudioClip;

		for (int i = 1; i <= 14; i++) {
			cardSounds.Add(Resources.Load("common/card" + i) as AudioClip);
		}
	}

	public void PlaySounds(List<string> strSounds) {
		List<Sound> sounds = new List<Sound>();
		for (int i = 0; i < strSounds.Count; i++) {
			sounds.Add(SoundMethods.fromStringRepresentation(strSounds[i]));
		}
		PlaySounds(sounds);
	}

    /// <summary>
    /// Each clip's delay is the time left on the current queue plus the lengths of the clips before
    /// it in this list. Example: endTime is 500 ms away and the clips last 1.2 s and 0.8 s, so they
    /// start at 500 and 1700 ms, and endTime becomes now + 2500 ms.
    /// </summary>
    public void PlaySounds(List<Sound> sounds) {
		double waitTime = 0;

		DateTime now = DateTime.Now;
		waitTime = Math.Max((endTime - now).TotalMilliseconds, 0);

		for (int i = 0; i < sounds.Count; i++) {
			AudioClip sound = GetAudioClip(sounds[i]);

			StartCoroutine(WaitAndPlaySound((float) waitTime, sound));

			waitTime += sound.length * 1000;
		}

		// Measured from the same now used for the delays, so the next call continues the queue
		// where this one ends.
		endTime = now.AddMilliseconds(waitTime);
	}

	private AudioClip GetAudioClip(Sound sound) {
		switch (sound) {
		case Sound.SIRA:
			return sira;
		case Sound.PROJECT_50:
			return project_50;
		case Sound.PROJECT_100:
			return project_100;
		case Sound.PROJECT_400:
			return project_400;
		case Sound.BALOOT:
			return baloot;
		case Sound.SUN:
			return sun;
		case Sound.CLUBS:
			return clubs;
		case Sound.DIAMONDS:
			return diamonds;
		case Sound.HEARTS:
			return hearts;
		case Sound.SPADES:
			return spades;
		case Sound.SND_DOUBLE:
			return sndDouble;
		case Sound.AWAL:
			return awal;
		case Sound.THANY:
			return thany;
		case Sound.HOKOM:
			return hokom;
		case Sound.ASHKAL:
			return ashkal;
		case Sound.WARAQ:
			return waraq;
		case Sound.PASS:
			return pass;
		case Sound.PASS2:
			return pass2;
		case Sound.DING:
			return ding;
		case Sound.CARD:
			// Random.Range with int bounds excludes the maximum, so indices 0 to 13 cover all 14
			// entries loaded in Awake.
			int rndCard = UnityEngine.Random.Range(0, 14);
			return cardSounds[rndCard];
		case Sound.IKA:
			return ika;
		case Sound.BEFOREYOU:
			return beforeyou;
		case Sound.FOUR:
			return four;
		case Sound.GAHWAA:
			return gahwaa;
		case Sound.HOKOM2:
			return hokom2;
		case Sound.THREE:
			return three;
		case Sound.TURNTOSUN:
			return turntosun;
		case Sound.HOKOMOPEN:
			return hokomopen;
		case Sound.HOKOMCLOSE:
			return hokomclose;
		}
		// Any Sound value without a case lands here.
		throw new System.ArgumentException("incorrect value " + sound, "sound");
	}
	
	private IEnumerator WaitAndPlaySound(float waitTime, AudioClip clip) {
		// Delays are kept in milliseconds; WaitForSeconds takes seconds and runs on scaled game
		// time.
		yield return new WaitForSeconds(waitTime / 1000);
		// Checking Mute when the wait ends means muting mid-queue drops the clips that have not
		// started yet.
		if (!Mute) {
			// PlayClipAtPoint creates a temporary audio source at the main camera, so overlapping
			// clips do not cut each other off.
			AudioSource.PlayClipAtPoint(clip, Camera.main.transform.position);
		}
	}
}

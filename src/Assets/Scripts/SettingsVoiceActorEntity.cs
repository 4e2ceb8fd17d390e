/*
 * Holds an Inspector-assigned name, chosen and not-chosen sprites, and an audio clip.
 */
using UnityEngine;

public class SettingsVoiceActorEntity : MonoBehaviour
{
	public string voiceActorName;
	public Sprite chosenSprite;
	public Sprite notChosenSprite;
	public AudioClip pass;

	// Use this for initialization
	void Start ()
	{

	}
}

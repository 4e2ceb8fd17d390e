/*
 * Lets the player pick one of three voice actors on the settings screen. Each actor object carries
 * a SettingsVoiceActorEntity with chosen and not-chosen sprites. Start tags each entity with its
 * voice-actor id and preselects the one Config reports. setDefaultVoiceActor resets all sprites,
 * marks the picked actor, saves its id under the "sound" PlayerPrefs key and plays a click.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SettingsGameSoundToggleManager : MonoBehaviour
{
    public GameObject Turki;
    public GameObject Maan;
    public GameObject Majeed;
    public AudioClip click;

    public AudioSource mainAudioSource;

    /// <summary>
    /// True until the first call to setDefaultVoiceActor, so the selection Start restores makes no
    /// sound.
    /// </summary>
    private bool firstTime;

    void Start()
    {
        firstTime = true;

        Turki.GetComponent<SettingsVoiceActorEntity>().name = KConstants.VOICE_ACTOR_ID_TURKI;
        Maan.GetComponent<SettingsVoiceActorEntity>().name = KConstants.VOICE_ACTOR_ID_MAAN;
        Majeed.GetComponent<SettingsVoiceActorEntity>().name = KConstants.VOICE_ACTOR_ID_MAJEED;

        // If the stored id matches none of the three constants, nothing is preselected and
        // firstTime stays true, so the player's first pick is silent.
        if (Config.GetVoiceActor() == KConstants.VOICE_ACTOR_ID_TURKI)
            setDefaultVoiceActor(Turki);
        else if (Config.GetVoiceActor() == KConstants.VOICE_ACTOR_ID_MAAN)
            setDefaultVoiceActor(Maan);
        else if (Config.GetVoiceActor() == KConstants.VOICE_ACTOR_ID_MAJEED)
            setDefaultVoiceActor(Majeed);
    }

    public void setDefaultVoiceActor(GameObject voiceActor)
    {
        clearDefaultVoiceActors();
        PlayerPrefs.SetString("sound", voiceActor.GetComponent<SettingsVoiceActorEntity>().name);
        voiceActor.GetComponent<Image>().sprite = voiceActor.GetComponent<SettingsVoiceActorEntity>().chosenSprite;


        // Only selections after the first play the click clip through the shared audio source.
        if (!firstTime)
        {
            mainAudioSource.clip = click;
            mainAudioSource.Play();
        }
        else
        {
            firstTime = false;
        }
    }

    private void clearDefaultVoiceActors()
    {
        Turki.GetComponent<Image>().sprite = Turki.GetComponent<SettingsVoiceActorEntity>().notChosenSprite;
        Maan.GetComponent<Image>().sprite = Maan.GetComponent<SettingsVoiceActorEntity>().notChosenSprite;
        Majeed.GetComponent<Image>().sprite = Majeed.GetComponent<SettingsVoiceActorEntity>().notChosenSprite;
    }

    private IEnumerator playSound(GameObject voiceActor)
    {
        AudioClip tempSound = voiceActor.GetComponent<SettingsVoiceActorEntity>().pass;
        mainAudioSource.clip = tempSound;
        mainAudioSource.Play();
        yield return new WaitForSeconds(tempSound.length);
        mainAudioSource.clip = click;
    }
}

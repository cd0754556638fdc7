/*
 * Plays sound effects and music through two AudioSources: the one on this object for one-shot
 * clips, and the one on the "MusicSource" object for music. It also holds a networked playback
 * path. The server starts a metronome coroutine that, once per clip length, sends a playRemote RPC
 * with a start offset to the other peers. Each receiver subtracts the message's transit time from
 * that offset and schedules the clip with PlayDelayed. The RPC methods and coroutines read
 * msource, so Start must have run first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour {

    private AudioSource asource;
    private AudioSource msource;

    public AudioClip[] audio_clips;
    private string music_name;
    private AudioClip music_clip;

    private List<int> net_delay;

    private NetworkView nv;

    private bool delay_measured;

    private bool playing;
    private int my_delay;
    private int slowest_delay;

    void Start () {
        asource = GetComponent<AudioSource>();
        // Requires an object named "MusicSource" with an AudioSource in the scene when Start runs;
        // every music method goes through msource.
        msource = GameObject.Find("MusicSource").GetComponent<AudioSource>();
    }
	
	public void pop() {
		// The integer overload of Random.Range excludes its maximum, so this picks one of pop1 to
		// pop4.
		asource.PlayOneShot(Resources.Load<AudioClip>("sounds/pop"+Random.Range(1,5)));
	}

	public void play(string s, float v = 1.0f) {
		asource.PlayOneShot(Resources.Load<AudioClip>(s), v);
	}

    public void startMusic() {
        // The clip path follows the active variant, for example variant 2 loads "music/music_2".
        msource.clip = Resources.Load<AudioClip> ("music/music_" + GlobalManager.current_variant);
        msource.Play();
    }

    public void stopMusic() {
        msource.Stop();
    }

    public void setMusicPitch(float p) {
        msource.pitch = p;
    }

    IEnumerator measureMyDelay() {
        my_delay = Network.GetLastPing(Network.connections[0]);
        yield return new WaitForSeconds(1.0f);
    }

    IEnumerator measureAllDelay() {
        while(music_name != string.Empty) {
            for(int i = 0; i < Network.connections.Length; i++) {
                net_delay[i] = Network.GetAveragePing(Network.connections[i]);
            }

            Debug.Log("---"+net_delay[0]+"---"+net_delay[1]+"---"+net_delay[2]+"---"+net_delay[3]+"---");

            int slowest = net_delay[0];

            for(int i = 0; i < Network.connections.Length; i++) {
                if(i > 0 && net_delay[i] > slowest) slowest = net_delay[i];
            }
            
            nv.RPC ("receiveSlowestAndPlay", RPCMode.AllBuffered, slowest);

            yield return new WaitForSeconds(1.0f);
        }
    }

    /// <summary>
    /// Repeats until music_name becomes the empty string. The interval is the clip length, so one
    /// synced replay is requested per loop of the clip.
    /// </summary>
    IEnumerator metronome(float interval) {
        while(music_name != string.Empty) {
            SyncPlay(1.0f);
            yield return new WaitForSeconds(interval);
        }
    }

    [RPC]
    private void startSyncClients() {
        // The clip is picked by this player's id, so audio_clips needs an entry for every player
        // id in use.
        music_name = audio_clips[NetworkManager.my_player_id].name;
        music_clip = audio_clips[NetworkManager.my_player_id];
        msource.clip = music_clip;

        // Only the server starts the metronome and sets playing; clients just load the clip and
        // wait for playRemote.
        if(Network.isServer) {
            StartCoroutine(metronome(music_clip.length));
            playing = true;
        }
    }

    [RPC]
    private void receiveSlowestAndPlay(int d) {
		if(Network.isServer) {
            slowest_delay = d;            
            
            // The playing flag keeps a second metronome coroutine from starting alongside the one
            // already running.
            if(!playing) {
                StartCoroutine(metronome(music_clip.length));
                playing = true;
            }
        }
	}

	[RPC]
	private void playRemote(float offset, float nt, NetworkMessageInfo info) {
        GameObject.Find("Debug").GetComponent<Text>().text = string.Empty;

        GameObject.Find("Debug").GetComponent<Text>().text += "sender_net_time: " + nt;
        GameObject.Find("Debug").GetComponent<Text>().text += "\ninfo_ts: " + info.timestamp;

        // Network.time minus the sender's timestamp is the transit time in seconds. Subtracting it
        // makes the delayed start land near the sender's intended moment. For example, an offset
        // of 1.0 with 0.12 s in transit gives PlayDelayed(0.88).
        double timeInTransit = Network.time - info.timestamp;

        Debug.Log("timeInTransit : " + timeInTransit);

        double newOffset = offset;

        newOffset -= timeInTransit;

        GameObject.Find("Debug").GetComponent<Text>().text += "\nremote_time: " + Network.time +"\ntit: "+ (float) timeInTransit + "\nnewOffset : " + newOffset + "\ndsp: " + AudioSettings.dspTime + "\nsamplerate: " + AudioSettings.outputSampleRate;

        syncMusic((float)newOffset);
	}

    private void syncMusic(float offset) {
        GameObject.Find("Debug").GetComponent<Text>().text += "\nbeforeplay_time: " + Network.time;

        msource.PlayDelayed(offset);

        GameObject.Find("Debug").GetComponent<Text>().text += "\nafterplay_time: " + Network.time;
    }

    private void SyncPlay(float offset) {
        // RPCMode.Others sends playRemote only to the other peers, not to the sender.
        nv.RPC ("playRemote", RPCMode.Others, offset, (float) Network.time);
    }
}

/*
 * Starts gameplay and music playback offset from each other by the latency slider's value in
 * seconds, so a player can align audio with the game. The StartGameAfterMusic coroutine branches
 * on the sign of that value, and Update advances elapsedTime only while isStart is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LatencyHelper : MonoBehaviour {
    bool isStart;

    AudioSource musicAudioSource;

    float elapsedTime;
    Slider latencySlider;

    /// <summary>
    /// With latency -0.3 the game starts at once and the music starts once Update has added 0.3 s
    /// to elapsedTime. With latency 0.2 the music starts first, and since isStart stays false
    /// elapsedTime stays 0, so the game starts when the audio clock reaches 0.2 s.
    /// </summary>
    IEnumerator StartGameAfterMusic() {
        elapsedTime = 0;
        isStart = false;
        float latency = latencySlider.value;
        if(latency < 0)
        {
            isStart = true;
            StartGame();
            while(elapsedTime + latency < 0) yield return null;
            musicAudioSource.pitch = 1;
            musicAudioSource.Play();
        }
        else
        {
            musicAudioSource.pitch = 1;
            musicAudioSource.Play();
            while(musicAudioSource.time < elapsedTime + latency) {
                // If the clip stops before the offset is reached, the coroutine ends without
                // starting the game.
                if(!musicAudioSource.isPlaying) {
                    isStart = false;
                    yield break;
                }
                yield return null;
            }
            if(musicAudioSource.isPlaying)
            {
                isStart = true;
                StartGame();
            }
        }
    }

    void Update()
    {
        if (isStart)
            elapsedTime += Time.deltaTime;
    }

    void StartGame(){}
}

/*
 * Drives the title screen: it fades the music in, and on StartGame fades an overlay image to
 * opaque and the music out before loading the Main scene. Both fades run as coroutines started by
 * name, so StartGame can stop the fade-in by name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Quadavik.Shooter.UI {
  public class TitleStart : MonoBehaviour {
    [SerializeField]
    private Image _image;

    private AudioSource _audioSource;

    private float _time;
    
    void Start() {
      _audioSource = GetComponent<AudioSource>();
      _audioSource.volume = 0;
      GoogleAnalyticsV4.instance.LogScreen("Title");
      StartCoroutine("FadeIn");
    }

    private IEnumerator FadeIn() {
      while(_time < 3) {
        _time += Time.deltaTime;
        // Silent for the first second, then rising to full volume at 3 seconds.
        _audioSource.volume = Mathf.Clamp01((_time - 1) / 2);
        yield return new WaitForEndOfFrame();
      }
    }

    public void StartGame() {
      GoogleAnalyticsV4.instance.LogEvent("Navigation", "Click", "Start", 0);
      StopCoroutine("FadeIn");
      StartCoroutine("FadeOutToMain");
    }

    public void Quit() {
      Application.Quit();
    }

    private IEnumerator FadeOutToMain() {
      while(_image.color.a < 1) {
        Color col = _image.color;
        // Alpha gains deltaTime each frame, so from a transparent start the fade-out lasts about
        // one second.
        col.a += Time.deltaTime;
        _image.color = col;

        _audioSource.volume -= Time.deltaTime;
        yield return new WaitForEndOfFrame();
      }
      SceneManager.LoadScene("Main");
    }
  }
}

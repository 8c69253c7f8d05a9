/*
 * Plays one clip chosen at random from its list at Start and, when _autoDestroy is set, destroys
 * its GameObject once playback stops.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class RandomAudio : MonoBehaviour
{
    [SerializeField]
    private AudioClip[] _clips;

    [SerializeField]
    private bool _autoDestroy;

    private AudioSource _audioSource;

    private void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        if (_clips != null && _clips.Length > 0)
        {
            _audioSource.clip = _clips[Random.Range(0, _clips.Length)];
            _audioSource.Play();
        }
    }

    private void Update()
    {
        if (_autoDestroy && !_audioSource.isPlaying)
            Destroy(gameObject);
    }

    /// <summary>
    /// Only takes effect if called before Start, as AmmoBox does right after Instantiate.
    /// </summary>
    public void SetClips(AudioClip[] clips)
    {
        _clips = clips;
    }
}

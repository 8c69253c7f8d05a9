/*
 * Synthesises a falling-pitch drone directly in the audio filter callback and mixes in an echo of
 * recent buffers. Awake sizes the phase array to _chord and reads the output rate.
 * OnAudioFilterRead then builds each frame from one sine voice per chord ratio: it shapes,
 * averages and soft-clips them and adds weighted copies of the last five buffers. Finally it
 * pushes the current buffer into that history.
 */
using UnityEngine;

namespace Quadavik.Shooter.Sound {
  [RequireComponent(typeof(AudioSource))]
  public class SoundGenerator : MonoBehaviour {
    /// <summary>
    /// Taken from the audio output rate in Awake; it must be set before the audio callback runs.
    /// </summary>
    private double _samplingFrequency;

    [SerializeField]
    private double _maxFrequency = 220;

    [SerializeField]
    private double _minFrequency = 40;

    [SerializeField, Range(0.0001f, 100)]
    private double _frequencyFalloff = 1;

    [SerializeField, Range(0f, 1f)]
    private float _echo;

    private double _frequency = 40f;

    private double _maxGain = 0.2;

    private double _gain = 1f;

    private readonly float[][] _speedCorrelation = {
      new float[]{0, 260},
      new float[]{31, 220},
      new float[]{62, 180},
      new float[]{94, 140},
      new float[]{125, 100},
      new float[]{157, 60},
      new float[]{188, 40},
      new float[]{219, 20},
      new float[]{251, 0},
    };

    [SerializeField]
    private double[] _chord = {
      1d,
      1.25d,
      1.5d,
      1.75d,
      0.5d,
      0.625d,
      0.75d,
      0.875d,
      0.25d,
      0.3125d,
      0.375d,
      0.4375d,
    };

    /// <summary>
    /// This array, like _chordPower, must be at least as long as _chord, because both are indexed
    /// by voice number.
    /// </summary>
    [SerializeField]
    private double[] _chordVolume = {
      1d,
      1d,
      1d,
      1d,
      0d,
      0d,
      0d,
      0d,
      0d,
      0d,
      0d,
      0d,
    };

    [SerializeField]
    private double[] _chordPower = {
      1d,
      1d,
      1d,
      1d,
      1d,
      1d,
      1d,
      1d,
      1d,
      1d,
      1d,
      1d,
    };

    private double[] _phase;

    private long _index;

    private float[][] _lastData; 

    void Awake() {
      _lastData = new float[5][];
      for(int i = 0; i < _lastData.Length; i++) {
        _lastData[i] = new float[2048];
      }
      _samplingFrequency = AudioSettings.outputSampleRate;
      _phase = new double[_chord.Length];
    }

    private void Update() {
    }

    void OnAudioFilterRead(float[] data, int channels) {
      Debug.Log(data.Length);
      double increment = 2 * System.Math.PI / _samplingFrequency;

      for (int i = 0; i < data.Length; i += channels) {
        _index++;

        // Ramps from 1 to 0 once per second of output, shaped by _frequencyFalloff. For example,
        // at 48000 Hz and _index 24000 the fraction is 0.5, so t is 0.5 and _frequency is
        // 0.5*(220-40)+40 = 130 with the defaults.
        double t = System.Math.Pow(1 - ((_index/_samplingFrequency) % 1), _frequencyFalloff);
        _frequency = t * (_maxFrequency - _minFrequency) + _minFrequency;
        double[] values = new double[_chord.Length];

        for(int c = 0; c < _chord.Length; c++) {
          // Each voice advances by its ratio times the swept frequency and is wrapped by 2π to
          // keep the phase small.
          _phase[c] += _frequency * increment * _chord[c];
          values[c] += System.Math.Sin(_phase[c]) * _chordVolume[c];
          if (_phase[c] > System.Math.PI*2) {
            _phase[c] -= System.Math.PI*2;
          }

          // Raises the magnitude to _chordPower but keeps the sign; zero is skipped so it is never
          // divided by.
          if(values[c] != 0)
            values[c] = System.Math.Pow(System.Math.Abs(values[c]), _chordPower[c]) * System.Math.Abs(values[c]) / values[c];
        }

        double val = 0;
        foreach (double value in values) {
          val += value;
        }
        val /= _chord.Length;

        // The average runs over every voice, silent ones included, and tanh keeps the result
        // within ±_gain before the echo is added.
        data[i] = (float)(System.Math.Tanh(val) * _gain);
        
        if(_lastData != null) {
          for(int j = 0; j < _lastData.Length && i < _lastData[j].Length; j++) {
            // Older frames weigh less: the weights are 5/5 down to 1/5 of _echo, read at the same
            // sample index in each past buffer; a past buffer shorter than this one adds nothing
            // past its end.
            data[i] += _lastData[j][i]*_echo*(_lastData.Length-j)/_lastData.Length;
          }
        }

        if (channels == 2) {
          data[i + 1] = data[i];
        }
      }

      for(int i = _lastData.Length - 1; i > 0; i--) {
        // Clones so that each history slot holds its own copy and later writes to data leave it
        // unchanged.
        _lastData[i] = (float[])_lastData[i-1].Clone();
      }
      _lastData[0] = (float[])data.Clone();
    }
  }
}

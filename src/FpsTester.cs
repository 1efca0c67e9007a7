/*
 * Counts rendered frames over a requested duration and reports the average through the TestEnded
 * event. TakeFPS starts a run by resetting the counter and timer. Update counts frames until the
 * timer reaches zero or below, then OnTestEnded logs the average and raises the event.
 */
using System;
using UnityEngine;

public class FpsTester : MonoBehaviour
{
    private int _framesAccumulated;
    private float _timer;
    private float _testDuration;

    /// <summary>
    /// Starts with an empty handler, so raising it needs no null check.
    /// </summary>
    public event EventHandler<TestEndedEventArgs> TestEnded = (a, b) => { };

    private void Update()
    {
        if (_timer > 0)
        {
            _timer -= Time.deltaTime;
            _framesAccumulated++;
            if (_timer <= 0)
            {
                OnTestEnded();
            }
        }
    }

    public void TakeFPS(float testDuration)
    {
        _framesAccumulated = 0;
        // A duration of zero or less never starts a run, because Update only counts while the
        // timer is positive.
        _timer = testDuration;
        _testDuration = testDuration;
    }

    private void OnTestEnded()
    {
        // Divides by the requested duration, not the measured time; 150 frames over 2.5 seconds
        // gives 60, and the int cast then truncates any fraction.
        var fps = _framesAccumulated / _testDuration;
        print("FpsTester - avg frames:" + fps);
        TestEnded(this,new TestEndedEventArgs() {AverageFPS = (int) fps, TestDuration = _testDuration});
    }

    public class TestEndedEventArgs : EventArgs
    {
        public int AverageFPS { get; set; }
        public float TestDuration { get; set; }
    }
}

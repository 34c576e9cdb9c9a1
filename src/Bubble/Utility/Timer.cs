/*
 * A deadline on scaled game time: StartTimer sets the end, Running stays true until Time.time
 * reaches it, and calling StartTimer again restarts it.
 */
using UnityEngine;

namespace Bubble.Utility
{
    /// <summary>
    /// 计时器，计时期间Running为真
    /// </summary>
    public class Timer
    {
        private float _endTime;

        public bool Running => Time.time < _endTime;

        public void StartTimer(float seconds)
        {
            _endTime = Time.time + seconds;
        }
    }
}

// Stand-in for NodeCanvas.Tasks.Actions.Wait: an action that succeeds after waitTime seconds of game time.
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.Tasks.Actions
{
    public class Wait : ActionTask
    {
        public BBParameter<float> waitTime = new BBParameter<float>(1f);

        private float _startTime;

        protected override void OnExecute() => _startTime = Time.time;

        protected override void OnUpdate()
        {
            if (Time.time - _startTime >= waitTime.value)
            {
                EndAction(true);
            }
        }
    }
}

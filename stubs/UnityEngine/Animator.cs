// Stand-in for Unity's Animator: it keeps the state it was told to play per layer; clips are 0 s long, so a state is done after one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length => 0f;
        public float frameRate { get; set; } = 60f;
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip clipValue;
        public AnimationClip clip => clipValue;
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        internal float normalized;
        public bool IsName(string name) => stateName != null && stateName == name;
        public float normalizedTime => normalized;
    }

    public class Animator : Behaviour
    {
        sealed class Layer
        {
            public string current, next;
            public int startFrame;
            public float transitionEnd;
            public float weight;
        }

        readonly Dictionary<int, Layer> layers = new Dictionary<int, Layer>();

        /// <summary>
        /// Stored but never read here, so it does not scale playback or transitions as
        /// Animator.speed does in Unity.
        /// </summary>
        public float speed { get; set; } = 1f;

        Layer At(int layer)
        {
            if (!layers.TryGetValue(layer, out var l)) layers[layer] = l = new Layer { weight = layer == 0 ? 1f : 0f };
            if (l.next != null && Time.time >= l.transitionEnd) { l.current = l.next; l.next = null; }
            return l;
        }

        public void Play(string stateName) => Play(stateName, 0);
        public void Play(string stateName, int layer)
        {
            var l = At(layer);
            l.current = stateName;
            l.next = null;
            l.startFrame = Time.frameCount;
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) => CrossFadeInFixedTime(stateName, fixedTransitionDuration, 0);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer)
        {
            var l = At(layer);
            if (fixedTransitionDuration <= 0f) { Play(stateName, layer); return; }
            if (l.next == stateName) return;
            l.next = stateName;
            l.startFrame = Time.frameCount;
            l.transitionEnd = Time.time + fixedTransitionDuration;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var l = At(layerIndex);
            return new AnimatorStateInfo { stateName = l.current, normalized = l.current != null && Time.frameCount > l.startFrame ? 1f : 0f };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var l = At(layerIndex);
            // The clip is a new object named after the state, whereas Unity returns the clip the
            // state plays, whose name can differ from the state's.
            return l.current == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clipValue = new AnimationClip { name = l.current } } };
        }

        public int GetNextAnimatorClipInfoCount(int layerIndex) => At(layerIndex).next != null ? 1 : 0;
        public bool IsInTransition(int layerIndex) => At(layerIndex).next != null;

        public void SetLayerWeight(int layerIndex, float weight) => At(layerIndex).weight = weight;
    }
}

/*
 * Measures frame rate by counting Update calls and averaging them over windows of at least one
 * real-time second.
 */
using UnityEngine;

namespace DRAVOVIA.Debug_ {
    public class FpsCounter {
        private float m_fps;
        private float m_prevTime;
        private int m_frames;

        public void Update() {
            float curTime = Time.realtimeSinceStartup;
            float delta = curTime - m_prevTime;
            ++m_frames;
            // For example, 62 frames over 1.02 s give about 60.8. m_prevTime starts at 0, so the
            // first window is measured from time 0.
            if(delta >= 1.0f) {
                m_fps = m_frames / delta;
                m_prevTime = curTime;
                m_frames = 0;
            }
        }

        public float Get() {
            return m_fps;
        }
    }
}

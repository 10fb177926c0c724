/*
 * Counts rendered frames and writes a frames-per-second figure into the attached Text every half
 * second of real time.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

namespace UnityStandardAssets.Utility
{
    [RequireComponent(typeof(Text))]
    public class FPSCounter : MonoBehaviour
    {
        const float fpsMeasurePeriod = 0.5f;
        private int m_FpsAccumulator = 0;
        private float m_FpsNextPeriod = 0;
        private int m_CurrentFps;
        const string display = "{0} FPS";
        private Text m_Text;

        private void Start()
        {
            m_FpsNextPeriod = Time.realtimeSinceStartup + fpsMeasurePeriod;
            m_Text = GetComponent<Text>();
        }


        /// <summary>
        /// Only frames that will actually render are counted, so frames skipped by on-demand
        /// rendering lower the figure.
        /// </summary>
        private void Update()
        {
            // measure average frames per second
            if (OnDemandRendering.willCurrentFrameRender) m_FpsAccumulator++;
            if (Time.realtimeSinceStartup > m_FpsNextPeriod)
            {
                // Shows 0 while the object named Camera has its camera disabled.
                if (GameObject.Find("Camera").GetComponent<Camera>().enabled)
                {
                    // The count over 0.5 s is scaled to one second, so 30 frames gives 60.
                    m_CurrentFps = (int)(m_FpsAccumulator / fpsMeasurePeriod);
                }
                else
                {
                    m_CurrentFps = 0;
                }
                m_FpsAccumulator = 0;
                // Advancing from the previous deadline keeps the windows on a fixed grid. After a
                // long stall, the next frames close several windows in a row with small counts.
                m_FpsNextPeriod += fpsMeasurePeriod;
                m_Text.text = string.Format(display, m_CurrentFps);
            }
        }

    }
}

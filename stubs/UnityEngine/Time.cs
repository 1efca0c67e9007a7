// Stand-in for the Unity engine (UnityEngine): Time, the engine clock advanced by EngineHost.Step (not the
// wall clock), so that a run is repeatable.
namespace UnityEngine {

    public static class Time {

        internal static double s_Time;            // game time at the current frame
        internal static double s_FixedTime;       // time of the last fixed step
        internal static double s_FixedAccumulator;
        internal static float s_DeltaTime;
        internal static int s_FrameCount;
        internal static bool s_InFixedStep;
        private static float s_FixedDeltaTime = 0.02f;

        public static float time {
            get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); }
        }

        /// <summary>The frame's time; fixedDeltaTime inside FixedUpdate.</summary>
        public static float deltaTime {
            get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; }
        }

        public static float fixedDeltaTime {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = value < 0.0001f ? 0.0001f : value; }
        }

        public static int frameCount {
            get { return s_FrameCount; }
        }

        internal static void BeginFrame(float frameTime) {
            s_FrameCount++;
            s_DeltaTime = frameTime;
            s_Time += s_DeltaTime;
            s_FixedAccumulator += s_DeltaTime;
        }

        internal static void Reset() {
            s_Time = s_FixedTime = s_FixedAccumulator = 0;
            s_DeltaTime = 0f;
            s_FrameCount = 0;
            s_InFixedStep = false;
            s_FixedDeltaTime = 0.02f;
        }
    }
}

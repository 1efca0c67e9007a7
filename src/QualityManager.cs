using UnityEngine;

/// <summary>
/// Picks the quality level: the first start measures the frame rate (FpsTester) and keeps the lowest
/// quality when it is below lowFpsThreshold; the choice is saved in the profile and applied on later
/// starts. A match start measures again while the quality is not the lowest.
/// </summary>
public class QualityManager : Singleton<QualityManager> {

    [SerializeField] private FpsTester fpsTester = null;
    [SerializeField] private float testDuration = 2f;
    [SerializeField] private int lowFpsThreshold = 25;
    [SerializeField] private int lowestQualityLevel = 0;

    private bool isTesting;

    public void SetQuality(bool fpsTest) {
        SaveData saveData = Singleton<GameSettings>.Instance.saveData;
        if(fpsTest && !saveData.isFpsTested) {
            StartTest();
        } else if(saveData.isLowestQuality) {
            QualitySettings.SetQualityLevel(lowestQualityLevel, true);
        }
    }

    public void CheckFps() {
        if(!Singleton<GameSettings>.Instance.saveData.isLowestQuality) {
            StartTest();
        }
    }

    private void StartTest() {
        if(isTesting) {
            return;
        }
        isTesting = true;
        fpsTester.TestEnded += FpsTester_TestEnded;
        fpsTester.TakeFPS(testDuration);
    }

    private void FpsTester_TestEnded(object sender, FpsTester.TestEndedEventArgs e) {
        fpsTester.TestEnded -= FpsTester_TestEnded;
        isTesting = false;

        GameSettings gameSettings = Singleton<GameSettings>.Instance;
        gameSettings.saveData.isFpsTested = true;
        if(e.AverageFPS < lowFpsThreshold) {
            print("QualityManager - " + e.AverageFPS + " fps, lowest quality");
            gameSettings.saveData.isLowestQuality = true;
            QualitySettings.SetQualityLevel(lowestQualityLevel, true);
        }
        gameSettings.SaveAll();
    }
}

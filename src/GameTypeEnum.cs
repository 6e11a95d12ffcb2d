/// <summary>
/// Unnumbered, so the values run 0 (AllvsAll) to 6 (BombHangar).
/// </summary>
public enum GameTypeEnum { AllvsAll, BombCarriers, CaptureCarriers, BringDownZep, ProtectZep, CaptureFlag, BombHangar }

/// <summary>
/// The four image and word combinations of an SMEM aphasia session.
/// </summary>
public enum SMEM_AphasiaMode { amImageImage, amImageWord, amWordImage, amWordWord }

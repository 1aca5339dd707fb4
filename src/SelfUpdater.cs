/*
 * Downloads a signed update installer in numbered parts to the temp folder, verifies it, and
 * launches it on request. StartSelfUpdateChecking reads the update info once per process. If an
 * update is available, DownloadSelfUpdates either reuses a complete installer whose RSA signature
 * already checks out, or fetches and verifies the parts, joins them while hashing, and checks the
 * whole hash. Only after that check passes are the static path, arguments and execution type set,
 * which makes SelfUpdateIsReadyForInstall true. A player preference decides whether the prominent
 * offer shows: skipping sets it, and starting the installer clears it.
 */
using ObdaRo;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

public static class SelfUpdater {
    /// <summary>
    /// Stays empty until a verified installer is ready; its emptiness is the readiness test.
    /// </summary>
    private static string UpdateInstallerFilepath = string.Empty;
    private static string UpdateInstallerArgs = string.Empty;
    /// <summary>
    /// Makes StartSelfUpdateChecking begin the check only once per process, since nothing resets
    /// it.
    /// </summary>
    private static bool UpdateSearchStarted = false;
    public enum UpdateExecutionType { NoOverride, RunExecutable, OpenLocalFileUrl }
    private static UpdateExecutionType executionType = UpdateExecutionType.NoOverride;

    const string HIDE_AGRESSIVE_SELF_UPDATE_OFFER = "HideAgressiveSelfUpdateOffer";

    public static void StartUpdateInstaller() {
        HaPlayerPrefs.SetBool(HIDE_AGRESSIVE_SELF_UPDATE_OFFER, false); // Make the update popup reappear on next start.

        // Default: open the installer as a local file url.
        if(executionType == UpdateExecutionType.NoOverride) {
            // NoOverride is mapped to opening the file URL, so the default branch is reached only
            // for values outside the enum.
            executionType = UpdateExecutionType.OpenLocalFileUrl;
        }

        switch (executionType) {
            case UpdateExecutionType.RunExecutable:
                // Empty arguments use the single-argument Process.Start overload.
                if (string.IsNullOrEmpty(UpdateInstallerArgs)) {
                    Process.Start(UpdateInstallerFilepath);
                } else {
                    Process.Start(UpdateInstallerFilepath, UpdateInstallerArgs);
                }
                break;
            case UpdateExecutionType.OpenLocalFileUrl:
                Application.OpenURL("file://" + UpdateInstallerFilepath);
                break;
            default:
                UnityEngine.Debug.LogErrorFormat("Error: SelfUpdater.StartUpdateInstaller() bad executionType: {0}", executionType.ToString());
                break;
        }
    }

    public static bool ShouldShowAgressiveUpdateOffer() {
        // The offer shows only once an installer is verified and the user has not chosen to skip;
        // the preference reads as false when unset.
        return SelfUpdateIsReadyForInstall() && !HaPlayerPrefs.GetBoolDefaultToFalse(HIDE_AGRESSIVE_SELF_UPDATE_OFFER);
    }

    public static bool SelfUpdateIsReadyForInstall() {
        return !string.IsNullOrEmpty(UpdateInstallerFilepath);
    }

    public static void UserWantsToSkipUpdate() {
        HaPlayerPrefs.SetBool(HIDE_AGRESSIVE_SELF_UPDATE_OFFER, true);
    }

    /// <summary>
    /// Reads parts named prefix.0000, prefix.0001 and so on from partBasePath. Each part is
    /// appended to dstPath and the same bytes go to one SHA-256 hasher, so the callback gets the
    /// hash of the whole joined file. It yields once before each part to spread the work over
    /// frames.
    /// </summary>
    static IEnumerator ConcatAndSHA256HashFile(string dstPath, string partBasePath, string partFilenamePrefix, int noParts, Action<byte[]> callback) {
        SHA256 hasher = SHA256.Create();

        using (Stream destStream = File.Open(dstPath, FileMode.Create)) {
            int partNo = 0;
            while (partNo < noParts) {
                yield return null;
                string partName = string.Format("{0}.{1:D4}", partFilenamePrefix, partNo);
                using (Stream source = File.OpenRead(Path.Combine(partBasePath, partName))) {
                    int bytes_read;
                    byte[] buffer = new byte[65536];
                    while ((bytes_read = source.Read(buffer, 0, buffer.Length)) > 0) {
                        hasher.TransformBlock(buffer, 0, bytes_read, null, 0);
                        destStream.Write(buffer, 0, bytes_read);
                    }
                }
                ++partNo;
            }
        }

        // Finalize the hash.
        byte[] fakeByte = new byte[1];
        // A zero-length final block completes the hash without adding bytes; hasher.Hash is only
        // available after this call.
        hasher.TransformFinalBlock(fakeByte, 0, 0);

        callback(hasher.Hash);
    }

    /// <summary>
    /// Reports true only when every part is on disk with a valid signature; a failed download or a
    /// bad signature reports false and stops.
    /// </summary>
    static IEnumerator DownloadSelfUpdateParts(General.ReadSelfUpdateResult selfUpdateInfos, Action<bool> callback) {
        int partNo = 0;
        while(partNo < selfUpdateInfos.NumUpdateInstallerParts()) {
            // Step 1: Skip the leading parts that already have the correct signature.

            string localFileName = string.Format("{0}.{1:D4}", selfUpdateInfos.InstallerLocalFilename, partNo);
            string localFilepath = Path.Combine(Path.GetTempPath(), localFileName);

            // Leading parts already on disk with a valid signature are kept. The first part that
            // fails this check ends the scan, and every part from it onward is downloaded again,
            // even ones that were valid.
            bool sigWasGood = false;
            yield return SigCheckTools.IsFileRsaSigOk(localFilepath, selfUpdateInfos.UpdateInstallerPartRSA_PKCS15s[partNo], (bool sigGood) => {
                sigWasGood = sigGood;
            });
            if (!sigWasGood) {
                break;
            }
            UnityEngine.Debug.LogFormat("Part {0} aldready good in SelfUpdater.DownloadSelfUpdateParts().", partNo);
            partNo++;
        }

        while(partNo < selfUpdateInfos.NumUpdateInstallerParts()) {
            // Step 2: Download the remaining parts and check their signatures.

            string url = selfUpdateInfos.UpdateInstallerPartsBaseUrl + string.Format(".{0:d4}", partNo);

            string localFileName = string.Format("{0}.{1:D4}", selfUpdateInfos.InstallerLocalFilename, partNo);
            string localFilepath = Path.Combine(Path.GetTempPath(), localFileName);

            bool downloadSuccess = false;
            byte[] sha256OfDownload = null;

            UnityEngine.Debug.LogFormat("About to download part {0} in SelfUpdater.DownloadSelfUpdateParts().", partNo);
            yield return General.DownloadAndSHA256HashFile(url, localFilepath, (bool _downloadSuccess, byte[] _sha256OfDownload) => {
                downloadSuccess = _downloadSuccess;
                sha256OfDownload = _sha256OfDownload;
            });
            if (!downloadSuccess) {
                UnityEngine.Debug.LogFormat("Error: download {0} failed in SelfUpdater.DownloadSelfUpdateParts().", url);
                callback(false);
                yield break;
            }

            bool signatureGood = false;
            // Each part's SHA-256 from the download is checked against that part's own signature
            // before the next part starts.
            yield return SigCheckTools.VerifyRSASig(sha256OfDownload, selfUpdateInfos.UpdateInstallerPartRSA_PKCS15s[partNo], (bool _signatureGood) => {
                signatureGood = _signatureGood;
            });
            if (!signatureGood) {
                UnityEngine.Debug.LogFormat("Error: bad part signature {0} in SelfUpdater.DownloadSelfUpdateParts().", partNo);
                callback(false);
                yield break;
            }

            ++partNo;
        }

        callback(true);
    }

    static IEnumerator DownloadSelfUpdates(General.ReadSelfUpdateResult selfUpdateInfos) {
        yield return null;

        // The complete installer uses the parts' local filename without the numeric suffix, in the
        // temp folder.
        string completeUpdateInstallerPath = Path.Combine(Path.GetTempPath(), selfUpdateInfos.InstallerLocalFilename);

        // Step 1a: Check if the complete installer already exists locally.

        bool completeInstallerSigGood = false;
        yield return SigCheckTools.IsFileRsaSigOk(completeUpdateInstallerPath, selfUpdateInfos.UpdateInstallerRSA_PKCS15, (bool sigGood) => {
            completeInstallerSigGood = sigGood;
        });

        // Parts are downloaded and joined only when the existing complete file fails its check;
        // otherwise that file is used as it is.
        if (!completeInstallerSigGood) {
            // Step 1b: Download electronic update parts.
            bool allPartsDownloaded = false;
            yield return DownloadSelfUpdateParts(selfUpdateInfos, (bool _allPartsDownloaded) => {
                allPartsDownloaded = _allPartsDownloaded;
            });
            if (!allPartsDownloaded) {
                yield break;
            }

            // Step 2a: Check signature (do not update in case of failure).

            byte[] completeInstallerHash = null;
            UnityEngine.Debug.Log("Running ConcatAndSHA256HashFile() in SelfUpdater.DownloadSelfUpdates().");
            yield return ConcatAndSHA256HashFile(completeUpdateInstallerPath, Path.GetTempPath(), selfUpdateInfos.InstallerLocalFilename, selfUpdateInfos.NumUpdateInstallerParts(), (byte[] hash) => {
                completeInstallerHash = hash;
            });

            if (completeInstallerHash == null) {
                UnityEngine.Debug.Log("Error: ConcatAndSHA256HashFile() failed in SelfUpdater.DownloadSelfUpdates().");
                yield break;
            }
            // The joined file's hash must also match the signature for the whole installer; having
            // every part valid is not enough.
            yield return SigCheckTools.VerifyRSASig(completeInstallerHash, selfUpdateInfos.UpdateInstallerRSA_PKCS15, (bool _signatureGood) => {
                completeInstallerSigGood = _signatureGood;
            });
        }

        if (!completeInstallerSigGood) {
            UnityEngine.Debug.Log("Error: bad complete signature in SelfUpdater.DownloadSelfUpdates().");
            yield break;
        }

        // These fields are set only after the complete signature passes, and StartUpdateInstaller
        // and the readiness check rely on that.
        UpdateInstallerArgs = selfUpdateInfos.UpdateInstallerCmndlineArgs;
        UpdateInstallerFilepath = completeUpdateInstallerPath;
        executionType = selfUpdateInfos.UpdateExecutionType;
        UnityEngine.Debug.LogFormat("SelfUpdater.DownloadSelfUpdates() update is ready for install {0}", completeUpdateInstallerPath);
    }

    public static void StartSelfUpdateChecking(MonoBehaviour coroutineStarter) {
        if (UpdateSearchStarted) {
            return;
        }
        UpdateSearchStarted = true;
       
        // The download coroutine runs on the same MonoBehaviour, so it stops if that object is
        // destroyed or deactivated.
        coroutineStarter.StartCoroutine(General.ReadSelfUpdateUrl((General.ReadSelfUpdateResult selfUpdateInfos) => {
            if (!selfUpdateInfos.UpdateAvailable) {
                UnityEngine.Debug.Log("SelfUpdater.StartSelfUpdateChecking() found no update.");
                return;
            }

            coroutineStarter.StartCoroutine(DownloadSelfUpdates(selfUpdateInfos));
        }));
    }
}

/*
 * Keeps a chosen set of viewer settings across sessions by gathering live setting objects from the
 * sun, camera, scene root and UI objects into one name-keyed map. Start fills the map. The first
 * Update after SettingsFile is set loads that file into those settings once, and quitting writes
 * them back. SerializeString and LoadString make the same round trip through a UTF-8 string
 * instead of a file. Everything goes through the one serializer and the one map, so Start must
 * have run before any load or save.
 */
using selratia.settings;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class SettingsPersister : MonoBehaviour
{
  /// <summary>
  /// Each stored name maps to a controller's own setting object, and the serializer reads and
  /// writes these by name. Changing a key changes which stored entry that setting matches.
  /// </summary>
  readonly Dictionary<string, ISetting> persistedParams = new Dictionary<string, ISetting>();
  readonly SettingsSerializer serializer = new SettingsSerializer();

  public string SettingsFile;
  public bool loaded = false;

  void Start()
  {
    EnvironmentController envController = GameObject.Find("Sun").GetComponent<EnvironmentController>();
    CameraController camController = GameObject.Find("Camera").GetComponent<CameraController>();
    FPSController FPSController = GameObject.Find("Camera").GetComponent<FPSController>();
    SceneLoader sceneLoader = GameObject.Find("RootNode").GetComponent<SceneLoader>();
    UIController uiController = GameObject.Find("UI").GetComponent<UIController>();

    persistedParams["SafeFrame"] = uiController.SafeFrame;
    persistedParams["UseProxyLOD"] = (sceneLoader.UseProxyLOD);
    persistedParams["UseNodePreviewLOD"] = (sceneLoader.UseNodePreviewLOD);
    persistedParams["CosmosLoadLOD0"] = (sceneLoader.CosmosLoadLOD0);
    persistedParams["ShadowsQuality"] = (envController.ShadowsQuality);
    persistedParams["AutoExposureON"] = (envController.AutoExposureON);
    persistedParams["AutomaticIBLSunON"] = (envController.AutomaticIBLSun);
    persistedParams["DepthOfFieldON"] = (envController.DepthOfFieldON);
    persistedParams["FlySpeed"] = (camController.FlySpeed);
    persistedParams["MouseSensitivity"] = (camController.MouseSensitivity);
    persistedParams["SmoothMovementDelay"] = (camController.EaseOutDelay);
    persistedParams["TemporalAntialiasingON"] = (camController.TemporalAntialiasingON);
    persistedParams["ToneMapMode"] = (envController.ToneMapMode);
  }

  public string SerializeString()
  {
    MemoryStream memStream = new MemoryStream();
    this.serializer.Save(memStream, persistedParams);
    return Encoding.UTF8.GetString(memStream.ToArray());
  }

  public void LoadString(string data)
  {
    var memStream = new MemoryStream(Encoding.UTF8.GetBytes(data));
    this.serializer.Load(memStream, persistedParams);
  }

  void Update()
  {
    if (SettingsFile != null && !loaded) {
      // The flag is set before loading, so the file is read at most once, even if Load throws or
      // SettingsFile is assigned again later.
      loaded = true;
      serializer.Load(SettingsFile, persistedParams);
    }
  }

  void OnApplicationQuit()
  {
    if (SettingsFile != null) {
      serializer.Save(SettingsFile, persistedParams);
    }
  }
}

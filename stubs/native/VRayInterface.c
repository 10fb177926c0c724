/* Stand-in for the host render plug-in's native module (VRayInterface.dll): plain answers, no callbacks but the asset library's folder. */
#include <stdio.h>
#include <stdlib.h>

void VRayInterface_SetVFBState(void *renderer) { }
void VRayInterface_GroupWindow(void *window, void *group) { }
void VRayInterface_SetAutoTransferFunction(void *renderer) { }
void VRayInterface_WrapInTexNormalMap(void *renderer) { }
void VRayInterface_BeginInteractiveUpdate(void) { }
void VRayInterface_EndInteractiveUpdate(void) { }
void VRayInterface_ClearOffDocPlugins(void) { }
void VRayInterface_CreateOffDocPlugin(const char *name, const char *type) { }
void VRayInterface_SetOffDocPluginProperty(const char *plugin, const char *param, const char *value) { }
void VRayInterface_CommitOffDocPlugins(void) { }
int VRayInterface_Render(int frame, int flags) { return 0; }
int VRayInterface_GetRendererState(void) { return 0; }
void VRayInterface_SetExternalAnimation(int type, const double *matrices, int frames, const float *targetDistances) { }
void VRayInterface_ExportMaterial(void *renderer, const char *material, void *fetch, void *done) { }
void VRayInterface_EnumMaterialNames(void *cb) { }
void VRayInterface_SetSceneMaterialChangedCallback(void *cb) { }
/* The asset library's download folder (nothing is ever downloaded): "cosmos" under the home folder. */
void VRayInterface_CosmosWorkingDirectory(void (*cb)(const char *)) { char dir[4096]; const char *home = getenv("HOME"); snprintf(dir, sizeof dir, "%s/cosmos/", home ? home : "/tmp"); cb(dir); }
void VRayInterface_CosmosEnumAllTags(void *cb) { }
void VRayInterface_CosmosEnumAllPackages(void *cb) { }
int VRayInterface_CosmosGetPackageInfo(const char *id, int rev, const char *name, void *cb) { return 0; }
int VRayInterface_CosmosDownloadPackage(const char *id, int rev, const char *folder) { return 0; }

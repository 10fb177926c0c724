/* Stand-in for the native AEC scene library (sceneman.dll): the entry points reached; the quality preset answers one parameter, no other callbacks, a swarm never connects. */
#include <stdlib.h>

typedef int (*preset_cb)(const char *plugin, const char *param, float value, void *ud);
typedef void (*file_param_cb)(const char *plugin, const char *param, void *ud);

/* One plain parameter per quality level (0 Low .. 5 HighPlus): the sampler's noise threshold halves with each level. */
int VRayAEC_EnumQualityPreset(int level, int gpu, int inv, float param, preset_cb cb, void *ud) { cb("SettingsDMCSampler", "adaptive_threshold", 0.04f / (1 << level), ud); return 1; }
int VRayAEC_EnumInteractivityPreset(int level, preset_cb cb, void *ud) { return 1; }
void VRayAEC_Meta_EnumFileParams(file_param_cb cb, int flags, void *ud) { }

/* Swarm client: an instance that never connects (0 would mean connected). */
void *VRayAEC_Swarm_Create(unsigned version, const char *gitRef, const char *binDir) { return calloc(1, 16); }
void VRayAEC_Swarm_Destroy(void *instance) { free(instance); }
int VRayAEC_Swarm_Connect(void *instance, const char *address, void *tagsChanged, void *ud) { return 1; }
void VRayAEC_Swarm_Disconnect(void *instance) { }
void VRayAEC_Swarm_GetWebUrl(void *instance, void *urlCb) { }
void VRayAEC_Swarm_NewSession(void *instance, int engine, int allowWorker, const char **tags, unsigned long long numTags, void *listen, void *ud, void *sessionIdCb) { }
void VRayAEC_Swarm_ModifySession(void *instance, const char *session, void *update) { }
int VRayAEC_Swarm_StopSession(void *instance, const char *session) { return 1; }

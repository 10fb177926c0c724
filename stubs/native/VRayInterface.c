/* Stand-in for the host render plug-in's native module (VRayInterface.dll): no host render plug-in behind it (plain answers), the asset library read from a local folder. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <dirent.h>
#include <sys/stat.h>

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
/* The asset library: a local folder, "cosmos" under the home folder, with one folder per package named by its id. Its
   "package.txt" gives the package name on the first line, then one "<type flags> <file>" line per file (the file name is
   also its token). One revision per package; a package is downloaded once all its files are in its folder. Two root
   tags: a package with a geometry file is a 3D model, any other a material. */
#define MAXF 32
typedef struct { char id[128], name[256], token[MAXF][256], file[MAXF][1024]; char *tokens[MAXF], *files[MAXF]; int types[MAXF], n, avail, tag; long long size; } package;
typedef void (*tag_cb)(int id, int parent, int order, const char *label);
typedef void (*package_cb)(const char *id, int rev, const char *name, long long size, const int *tags, int numTags);
typedef void (*info_cb)(const char *id, int rev, int topRev, int avail, const char *name, int count, char **tokens, char **files, const int *types);

static void library(char *dir, size_t n) { const char *home = getenv("HOME"); snprintf(dir, n, "%s/cosmos/", home ? home : "/tmp"); }

static int load(const char *id, package *p)
{
	char dir[1024], line[1400]; FILE *f; struct stat st; int type, at;
	library(dir, sizeof dir);
	snprintf(line, sizeof line, "%s%s/package.txt", dir, id);
	if (!(f = fopen(line, "r"))) return 0;
	memset(p, 0, sizeof *p); snprintf(p->id, sizeof p->id, "%s", id); p->avail = 3; p->tag = 2;
	if (fgets(p->name, sizeof p->name, f)) p->name[strcspn(p->name, "\r\n")] = 0;
	while (p->n < MAXF && fgets(line, sizeof line, f))
	{
		line[strcspn(line, "\r\n")] = 0;
		if (sscanf(line, "%d %n", &type, &at) < 1) continue;
		snprintf(p->token[p->n], sizeof p->token[0], "%s", line + at);
		snprintf(p->file[p->n], sizeof p->file[0], "%s%s/%s", dir, id, line + at);
		p->tokens[p->n] = p->token[p->n]; p->files[p->n] = p->file[p->n]; p->types[p->n] = type;
		if ((type & ~7) == 8) p->tag = 1;
		if (stat(p->file[p->n], &st) == 0) p->size += st.st_size; else p->avail = 2; /* 2 to download, 3 in place */
		p->n++;
	}
	fclose(f);
	return 1;
}

/* The package by id, else the first one with that name. */
static int find(const char *id, const char *name, package *p)
{
	char dir[1024]; DIR *d; struct dirent *e; int found = 0;
	if (id) return load(id, p);
	library(dir, sizeof dir);
	if (!name || !(d = opendir(dir))) return 0;
	while (!found && (e = readdir(d))) found = e->d_name[0] != '.' && load(e->d_name, p) && strcmp(p->name, name) == 0;
	closedir(d);
	return found;
}

void VRayInterface_CosmosWorkingDirectory(void (*cb)(const char *)) { char dir[1024]; library(dir, sizeof dir); cb(dir); }
void VRayInterface_CosmosEnumAllTags(tag_cb cb) { cb(1, 0, 0, "3D Models"); cb(2, 0, 1, "Materials"); }

void VRayInterface_CosmosEnumAllPackages(package_cb cb)
{
	char dir[1024]; DIR *d; struct dirent *e; package *p = malloc(sizeof *p);
	library(dir, sizeof dir);
	if ((d = opendir(dir)))
	{
		while ((e = readdir(d))) if (e->d_name[0] != '.' && load(e->d_name, p)) cb(p->id, 1, p->name, p->size, &p->tag, 1);
		closedir(d);
	}
	free(p);
}

int VRayInterface_CosmosGetPackageInfo(const char *id, int rev, const char *name, info_cb cb)
{
	package *p = malloc(sizeof *p); int found = find(id, name, p);
	if (found) cb(p->id, 1, 1, p->avail, p->name, p->n, p->tokens, p->files, p->types);
	free(p);
	return found;
}

/* Nothing is fetched: the download is done when the package's files are in place. */
int VRayInterface_CosmosDownloadPackage(const char *id, int rev, const char *folder) { package *p = malloc(sizeof *p); int done = load(id, p) && p->avail == 3; free(p); return done; }

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using selratia;
using Action = colibri.Action;

public class LightManager {

    public int NumLights => lights.Count;
    private GameObject parentGo;
    /// <summary>
    /// Keyed by the scene light's name. cbLight keeps the source object so that SetScales can
    /// replay it through the matching Handle overload.
    /// </summary>
    private Dictionary<string, LightData> lights = new Dictionary<string, LightData>();
    /// <summary>
    /// Names of directional lights in the order they were first added. Only element 0 is read, by
    /// enableFirstDirectLightShadowsIfExist.
    /// </summary>
    private List<string> directLights = new List<string>();
    private Dictionary<string, Material> materials = new Dictionary<string, Material>();
    private Material emissionMtl;
    /// <summary>
    /// Parsed profiles keyed by file name. A later light with the same file name reuses the first
    /// parse and its cookie.
    /// </summary>
    private Dictionary<string, IESProfile> IESProfiles = new Dictionary<string, IESProfile>();
    /// <summary>
    /// Both scales feed CalculateLightMult, and metersScale also turns scene lengths into HDRP
    /// sizes. They change only through SetScales.
    /// </summary>
    private float metersScale = 1f, photometricScale = 0.00209439f;

    /// <summary>
    /// Per-type inputs to CalculateLightMult. UnitPower is divided out only for units 1 and 3, and
    /// VRay2UnityFactor is the final multiplier.
    /// </summary>
    private struct PhotoLightParams {
        public int Units;
        public float Intensity;
        public Vec3 Color;
        public bool IsInfinite;
        public float UnitPower;
        public float VRay2UnityFactor;
        public PhotoLightParams(DirectLight light) {
            Units  = light.units;
            Intensity = light.intensity;
            Color = light.color;
            // Only the directional case is infinite. For units 0 this skips the metersScale²
            // multiply, and for units 1 and 3 it divides by metersScale².
            IsInfinite = true;
            UnitPower = 1f;
            VRay2UnityFactor = 2200f;
        }
        public PhotoLightParams(SpotLight light) {
            Units  = light.units;
            Intensity = light.intensity;
            Color = light.color;
            IsInfinite = false;
            // Example: angle 1 rad and penumbra 0 give both cosines cos(0.5) ≈ 0.8776, so
            // UnitPower = (1 − 0.8776)·2π² ≈ 2.42. The clamps keep each half-angle within 0..π/2.
            var cone_cos_falloff = Mathf.Cos(Mathf.Clamp(light.angle + light.penumbraAngle, 0, Mathf.PI) * 0.5f);
            var cone_cos = Mathf.Cos(Mathf.Clamp(light.angle - light.penumbraAngle, 0, Mathf.PI) * 0.5f);
            UnitPower = (1f - (cone_cos_falloff+cone_cos)*0.5f) * 2 * Mathf.PI * Mathf.PI;
            VRay2UnityFactor = 1f;
        }
        public PhotoLightParams(OmniLight light, float scale) {
            Units = light.units;
            Intensity = light.intensity;
            Color = light.color;
            IsInfinite = false;
            var radius = light.shpereRadius * scale;
            // Tests the unscaled radius, so a zero-radius light gets the fixed UnitPower and
            // factor whatever its transform scale.
            if (light.shpereRadius == 0f) {
                UnitPower = 4 * Mathf.PI * Mathf.PI;
                VRay2UnityFactor = 30000; // found to be equal if default intesity=40
            } else {
                UnitPower = radius * radius * 4 * Mathf.PI * Mathf.PI;
                // Because the factor contains UnitPower, the two cancel for units 1 and 3, leaving
                // intensity × 900 independent of sphere size. For units 0, 2 and 4 the result
                // grows with the sphere's area.
                VRay2UnityFactor = UnitPower * 900f;
            }
        }
        public PhotoLightParams(RectAreaLight light, Vector3 scale) {
            Units = light.units;
            Intensity = light.intensity;
            Color = light.color;
            IsInfinite = false;
            float area = 0;
            // width acts as the disc radius and as half the rectangle's width. Width 1 and height
            // 0.5 at unit scale give a 2 × 1 rectangle of area 2, UnitPower 2π ≈ 6.28 and a factor
            // of about 5655.
            if (light.isDisc == 1) {
                var radius = light.width * scale.x;
                area = Mathf.PI * radius * radius;
            } else {
                var width = light.width * scale.x * 2;
                var height = light.height * scale.y * 2;
                area = width * height;
            }
            UnitPower = area * Mathf.PI;
            VRay2UnityFactor = UnitPower * 900f;
        }
        public PhotoLightParams(IESLight light, float maxIntensityInCandela) {
            // A positive intensity on the light wins; otherwise the profile's peak candela is used
            // with a larger factor. Units is forced to 1, so CalculateLightMult takes the watts
            // branch with UnitPower 1.
            if (light.intensity > 0) {
                Intensity = light.intensity;
                VRay2UnityFactor = 3000; // determined with Real Flame
            } else {
                Intensity = maxIntensityInCandela;
                VRay2UnityFactor = 6000; // determined with Pheonix VFX
            }
            Units = 1;
            Color = light.color;
            IsInfinite = false;
            UnitPower = 1f;
        }
    };

    public LightManager(GameObject parentGo, Material emissionMtl) {
        this.parentGo = parentGo;
        this.emissionMtl = emissionMtl;
    }

    /// <summary>
    /// cbLight is the scene light kept for replay. unityLight is the GameObject carrying Light and
    /// HDAdditionalLightData.
    /// </summary>
    private struct LightData {
        public object cbLight;
        public GameObject unityLight;
        public float metersRange;
    };

    /// <summary>
    /// Destroys tracked materials, light objects and profile cookies, then empties all four
    /// collections. Unity's Destroy takes effect at the end of the frame, so the CB_DELETE_ prefix
    /// first moves each object off its name. That keeps it from being mistaken for a same-named
    /// replacement made this frame.
    /// </summary>
    public void Clear() {
        foreach (var m in materials.Values) {
            m.name = "CB_DELETE_" + m.name;
            GameObject.Destroy(m);
        }
        foreach (var l in lights.Values) {
            l.unityLight.name = "CB_DELETE_" + l.unityLight.name;
            GameObject.Destroy(l.unityLight);
        }
        foreach (var p in IESProfiles.Values) {
            var cookie = p.cookie;
            cookie.name = "CB_DELETE_" + cookie.name;
            GameObject.Destroy(cookie);
        }
        materials.Clear();
        lights.Clear();
        directLights.Clear();
        IESProfiles.Clear();
    }

    /// <summary>
    /// Always builds a new material from emissionMtl. Any material already stored under the name is
    /// renamed and destroyed first, so the dictionary holds one per name.
    /// </summary>
    private Material CreateLightMaterial(string name) {
        var m = new VRayMtl(emissionMtl);
        m.name = name;
        if (materials.ContainsKey(name)) {
            var old = materials[name];
            old.name = "CB_DELETE_" + name;
            GameObject.Destroy(old);
        }
        materials[name] = m;
        return m;
    }

    public void SetScales(float metersScale, float photometricScale) {
        // Uses a 1e-6 tolerance, so tiny float differences do not rebuild every light.
        if (!selratia.MathUtils.Equals(metersScale, this.metersScale, 1e-06f) || !selratia.MathUtils.Equals(photometricScale, this.photometricScale, 1e-06f)) {
            this.metersScale = metersScale;
            this.photometricScale = photometricScale;
            foreach (var l in new List<LightData>(lights.Values)) {
                // dynamic picks the Handle overload for the stored light's runtime type. Replace
                // is not Delete, so each known light takes the update path and is recomputed with
                // the new scales.
                Handle(Action.Replace, (dynamic)l.cbLight);
            }
        }
    }

    public void Handle(Action action, RectAreaLight light) {
        LightData lightData = new LightData();
        lightData.cbLight = light;
        Light lightType = null;
        HDAdditionalLightData hdLightType = null;
        var scale = Convert.ExtractScale(light.transform);
        scale.x = Mathf.Abs(scale.x);
        scale.y = Mathf.Abs(scale.y);
        // Stored half-extents are doubled into full sizes in scene units. metersScale is applied
        // only where HDRP shape sizes and the emissive area are set.
        float width = light.width * 2 * scale.x;
        float height = light.height * 2 * scale.y;
        var photoParams = new PhotoLightParams(light, scale);
        var lightIntensityLumens = CalculateLightMult(photoParams);

        var shapeName = light.name + "_shape";

        GameObject createOrUpdateShape(Color color) {
            GameObject go = GameObject.Find(shapeName);
            var shapeType = light.isDisc != 0 ? PrimitiveType.Sphere : PrimitiveType.Cube;
            if (go != null && !go.GetComponent<MeshFilter>().mesh.name.Contains(shapeType.ToString())) {
                var meshFilter = go.GetComponent<MeshFilter>();
                var path = shapeType == PrimitiveType.Sphere ? "New-Sphere.fbx" : "Cube.fbx";
                meshFilter.mesh = Resources.GetBuiltinResource<Mesh>(path);
            } else if (go == null) {
                go = GameObject.CreatePrimitive(shapeType);
                go.name = shapeName;
                go.transform.parent = parentGo.transform;
                var renderer = go.GetComponent<MeshRenderer>();
                renderer.sharedMaterial = CreateLightMaterial(shapeName);
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }

            Convert.TransformLocal(go.transform, light.transform, false);
            // A z of 0.001 flattens the cube or sphere into a thin panel or disc.
            go.transform.localScale = new Vector3(width, height, 0.001f);

            var physicalArea = width * metersScale * height * metersScale;
            var rectLightArea = lightIntensityLumens / 1875f;
            // Emission per square meter. For example, 3750 lumens on a 2 × 1 m panel gives (3750 /
            // 1875) / 2 = 1.
            var emitMult = rectLightArea / physicalArea;
            go.GetComponent<MeshRenderer>().sharedMaterial.SetColor("diffuse_color", color.linear);
            go.GetComponent<MeshRenderer>().sharedMaterial.SetColor("emission_color", new Color(emitMult, emitMult, emitMult));
            go.GetComponent<MeshRenderer>().sharedMaterial.SetInt("compensate_exposure", 0);
            go.GetComponent<MeshRenderer>().enabled = light.invisible == 0;
            return go;
        }

        if (lights.ContainsKey(light.name)) {
            lightData = lights[light.name];
            lightData.cbLight = light;
            if (action == Action.Delete) {
                UnityEngine.Object.Destroy(lightData.unityLight); 
                lights.Remove(light.name);
                DeleteEmissionShape(shapeName);
                return;
            } else {
                hdLightType = lightData.unityLight.GetComponent<HDAdditionalLightData>();
                lightType = lightData.unityLight.GetComponent<Light>();
            }
        } else {
            // GetComponent<Light> right after relies on HDAdditionalLightData bringing a Light
            // component with it.
            lightData.unityLight = new GameObject(light.name);
            hdLightType = lightData.unityLight.AddComponent<HDAdditionalLightData>();
            hdLightType.lightUnit = LightUnit.Lumen;
            lightType = lightData.unityLight.GetComponent<Light>();
            lightType.transform.parent = parentGo.transform;

            lights[light.name] = lightData;
        }
        hdLightType.type = HDLightType.Area;

        // Range is 2 × (half-diagonal + √(lumens / 2000)), using scene units. A 2 × 1 panel at
        // 8000 lumens gives 2 × (1.118 + 2) ≈ 6.24.
        var diagonal = new Vector2(width / 2, height / 2).magnitude;
        var offset = Mathf.Sqrt(lightIntensityLumens / 2000);
        lightData.metersRange = 2 * (diagonal + offset);
        lights[light.name] = lightData;
        hdLightType.range = lightData.metersRange;

        Convert.TransformLocal(hdLightType.transform, light.transform, true);
        hdLightType.shapeWidth = metersScale * width;
        hdLightType.shapeHeight = metersScale * height;
        hdLightType.color = Convert.Color(light.color).gamma;
        hdLightType.intensity = lightIntensityLumens;

        lightType.enabled = light.enabled == 1;

        // Shadow maps render on demand rather than every frame. Resolution is 512 here, 256 for
        // spot, IES and omni lights, and 1024 for directional lights.
        if (light.castShadows == 1) {
            hdLightType.SetShadowResolution(512);
            hdLightType.lightShadowRadius = lightData.metersRange;
            hdLightType.EnableShadows(true);
            hdLightType.shadowUpdateMode = ShadowUpdateMode.OnDemand;
        } else {
            hdLightType.EnableShadows(false);
        }
        if (light.enabled == 1) {
            createOrUpdateShape(lightType.color);
        } else {
            DeleteEmissionShape(shapeName);
        }
    }

    public void Handle(Action action, SpotLight light) {
        LightData lightData = new LightData();
        lightData.cbLight = light;
        Light lightType = null;
        HDAdditionalLightData hdLightType = null;
        // Caps the source angle at 177° for circular cones and 250° for pyramids.
        var shapeConeDegrees = light.shape == selratia.SpotLightShape.SpotCircleCone ? 177 : 250;
        float fullAngle = Mathf.Min(light.fullSpotAngle, Mathf.Deg2Rad * shapeConeDegrees);
        float shapeAngle = Mathf.Rad2Deg * fullAngle;
        // Below 6° the angle becomes √angle × 2.493, which widens narrow cones. 4° becomes 4.99°,
        // and 6° maps to about 6.11°, so both sides roughly meet at the threshold.
        if (shapeAngle < 6) {
            shapeAngle = Mathf.Pow(shapeAngle, 0.5f) * 2.493f;
        }
        var photoParams = new PhotoLightParams(light);
        // Scales with the square of the cone's share of π. With 10 watts, colour intensity 1, both
        // angles 1 rad and default scales: 10 × 0.00209439 / 2.42 ≈ 0.00867, then × 10000 × (1/π)²
        // ≈ 8.78 lumens.
        var lightIntensityLumens = CalculateLightMult(photoParams) * 10000 * Mathf.Pow(fullAngle / Mathf.PI, 2);
        if (lights.ContainsKey(light.name)) {
            lightData = lights[light.name];
            lightData.cbLight = light;
            if (action == Action.Delete) {
                UnityEngine.Object.Destroy(lightData.unityLight); 
                lights.Remove(light.name);
                return;
            } else {
                hdLightType = lightData.unityLight.GetComponent<HDAdditionalLightData>();
                lightType = lightData.unityLight.GetComponent<Light>();
            }
        } else {
            lightData.unityLight = new GameObject(light.name);
            hdLightType = lightData.unityLight.AddComponent<HDAdditionalLightData>();
            hdLightType.lightUnit = LightUnit.Lumen;
            lightType = lightData.unityLight.GetComponent<Light>();
            lightType.transform.parent = parentGo.transform;

            lights[light.name] = lightData;
        }
        Convert.TransformLocal(hdLightType.transform, light.transform, true);
        hdLightType.type = HDLightType.Spot;
        hdLightType.spotLightShape = light.shape == selratia.SpotLightShape.SpotCircleCone ? UnityEngine.Rendering.HighDefinition.SpotLightShape.Cone : UnityEngine.Rendering.HighDefinition.SpotLightShape.Pyramid;
        // The inner angle is a percentage of the capped full angle; an angle of 0.5 rad in a 1 rad
        // cone gives 50.
        hdLightType.SetSpotAngle(shapeAngle, light.angle / fullAngle * 100f);
        hdLightType.color = Convert.Color(light.color).gamma;
        hdLightType.intensity = lightIntensityLumens;
        hdLightType.aspectRatio = light.aspect;
        lightType.enabled = light.enabled == 1;
        // Range is √lumens, about 2.96 for 8.78 lumens.
        float offset = Mathf.Sqrt(lightIntensityLumens);
        lightData.metersRange = offset;
        lights[light.name] = lightData;
        hdLightType.range = offset;
        hdLightType.shapeRadius = 0.0f; // no shape options for now as with proprietary renderer 

        if (light.castShadows == 1) {
            hdLightType.SetShadowResolution(256);
            hdLightType.lightShadowRadius = lightData.metersRange;
            hdLightType.EnableShadows(true);
            hdLightType.shadowUpdateMode = ShadowUpdateMode.OnDemand;
        } else {
            hdLightType.EnableShadows(false);
        }
    }

    public void Handle(Action action, DirectLight light) {
        LightData lightData = new LightData();
        lightData.cbLight = light;
        Light lightType = null;
        HDAdditionalLightData hdLightType = null;
        var lightIntensityLumens = CalculateLightMult(new PhotoLightParams(light));
        if (lights.ContainsKey(light.name)) {
            lightData = lights[light.name];
            lightData.cbLight = light;
            if (action == Action.Delete) {
                UnityEngine.Object.Destroy(lightData.unityLight); 
                lights.Remove(light.name);
                directLights.Remove(light.name);
                return;
            } else {
                hdLightType = lightData.unityLight.GetComponent<HDAdditionalLightData>();
                lightType = lightData.unityLight.GetComponent<Light>();
            }
        } else {
            lightData.unityLight = new GameObject(light.name);
            hdLightType = lightData.unityLight.AddComponent<HDAdditionalLightData>();
            // Directional intensity is set in lux; the other types use lumens.
            hdLightType.lightUnit = LightUnit.Lux;
            lightType = lightData.unityLight.GetComponent<Light>();
            lightType.transform.parent = parentGo.transform;

            lights[light.name] = lightData;
            // Registered for enableFirstDirectLightShadowsIfExist and removed again on Delete.
            directLights.Add(light.name);
        }

        Convert.TransformLocal(hdLightType.transform, light.transform, true);
        hdLightType.type = HDLightType.Directional;
        // Keeps this light from driving the HDRP sky.
        hdLightType.interactsWithSky = false;
        hdLightType.color = Convert.Color(light.color).gamma;
        hdLightType.intensity = lightIntensityLumens;
        // Example: shadowRadius 0.1 at metersScale 1 gives an angular diameter of 8.
        hdLightType.angularDiameter = 80 * light.shadowRadius / metersScale;
        lightType.enabled = light.enabled == 1;
        // Derived from intensity, so 5000 lux gives 1. The shadow radius below reads it.
        lightData.metersRange = lightIntensityLumens / 5000f;
        lights[light.name] = lightData;
        hdLightType.shapeRadius = 0.0f; // no shape options for now as with proprietary renderer
        if (light.castShadows == 1) {
            hdLightType.SetShadowResolution(1024);
            hdLightType.lightShadowRadius = lightData.metersRange;
            hdLightType.EnableShadows(true);
            hdLightType.shadowUpdateMode = ShadowUpdateMode.OnDemand;
        } else {
            hdLightType.EnableShadows(false);
        }
    }

    public void Handle(Action action, IESLight light) {
        IESProfile ies = null;
        // Each file name is parsed once. A null parse returns before any light object exists and
        // caches nothing, so the next call parses again.
        if (IESProfiles.ContainsKey(light.iesFileName)) {
            ies = IESProfiles[light.iesFileName];
        } else {
            ies = IESEngine.ReadFromString(light.iesFileName, light.iesFileData);
            if (ies == null) {
                return;
            }
            IESProfiles.Add(light.iesFileName, ies);
        }
        // The peak candela is used only when light.intensity is not positive.
        float maxIntensityInCandela = ies.maximumIntensity;

        LightData lightData = new LightData();
        lightData.cbLight = light;
        Light lightType = null;
        HDAdditionalLightData hdLightType = null;
        var photoParams = new PhotoLightParams(light, maxIntensityInCandela);
        var lightIntensityLumens = CalculateLightMult(photoParams);
        if (lights.ContainsKey(light.name)) {
            lightData = lights[light.name];
            lightData.cbLight = light;
            if (action == Action.Delete) {
                UnityEngine.Object.Destroy(lightData.unityLight); 
                lights.Remove(light.name);
                return;
            } else {
                hdLightType = lightData.unityLight.GetComponent<HDAdditionalLightData>();
                lightType = lightData.unityLight.GetComponent<Light>();
            }
        } else {
            lightData.unityLight = new GameObject(light.name);
            hdLightType = lightData.unityLight.AddComponent<HDAdditionalLightData>();
            hdLightType.lightUnit = LightUnit.Lumen;
            lightType = lightData.unityLight.GetComponent<Light>();
            lightType.transform.parent = parentGo.transform;

            lights[light.name] = lightData;
        }
        Convert.TransformLocal(hdLightType.transform, light.transform, true);
        hdLightType.type = HDLightType.Point;
        hdLightType.color = Convert.Color(light.color).gamma;
        hdLightType.intensity = lightIntensityLumens;
        lightType.enabled = light.enabled == 1;
        // Range is √(15 × lumens), so 60 lumens gives 30.
        float offset = Mathf.Sqrt(lightIntensityLumens * 15);
        lightData.metersRange = offset;
        lights[light.name] = lightData;
        hdLightType.range = offset;
        if (light.castShadows == 1) {
            hdLightType.SetShadowResolution(256);
            hdLightType.lightShadowRadius = lightData.metersRange;
            hdLightType.EnableShadows(true);
            hdLightType.shadowUpdateMode = ShadowUpdateMode.OnDemand;
        } else {
            hdLightType.EnableShadows(false);
        }
        // The cached profile's cookie shapes the point light's distribution. Cookies are destroyed
        // only in Clear, since other lights may share them.
        hdLightType.SetCookie(ies.cookie);
    }

    public void Handle(Action action, OmniLight light) {
        LightData lightData = new LightData();
        lightData.cbLight = light;
        Light lightType = null;
        HDAdditionalLightData hdLightType = null;
        var scale = Convert.ExtractScale(light.transform);
        // The largest axis scale sizes the sphere, so non-uniform scale still yields a round bulb.
        var scaleFactor = Mathf.Max(scale.x, Mathf.Max(scale.y, scale.z));
        var photoParams = new PhotoLightParams(light, scaleFactor);
        var lightIntensityLumens = CalculateLightMult(photoParams);
        var sphereRadius = light.shpereRadius * scaleFactor;

        var sphereName = light.name + "_sphere";
        // Finds or creates the bulb sphere. Only a newly created sphere gets a new material; an
        // existing one keeps its own.
        GameObject createOrUpdateSphere(Color color) {
            GameObject sphere = GameObject.Find(sphereName);
            if (sphere == null) {
                sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                sphere.name = light.name + "_sphere";
                sphere.transform.parent = parentGo.transform;
                var renderer = sphere.GetComponent<MeshRenderer>();
                renderer.sharedMaterial = CreateLightMaterial(sphereName);
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }

            // Emission per square meter of sphere surface. Radius 0.1 m at 1000 lumens gives (1000
            // / 1875) / (4π × 0.01) ≈ 4.24.
            var physicalArea = 4 * Mathf.PI * Mathf.Pow(sphereRadius * metersScale, 2);
            var bulbArea = lightIntensityLumens / 1875f;
            var emitMult = bulbArea / physicalArea;
            sphere.transform.localPosition = Convert.Vector(light.transform.position);
            // A Unity primitive sphere has diameter 1, so twice the radius matches the bulb.
            sphere.transform.localScale = new Vector3(sphereRadius, sphereRadius, sphereRadius) * 2;
            sphere.GetComponent<MeshRenderer>().sharedMaterial.SetColor("diffuse_color", color.linear);
            sphere.GetComponent<MeshRenderer>().sharedMaterial.SetColor("emission_color", new Color(emitMult, emitMult, emitMult));
            sphere.GetComponent<MeshRenderer>().sharedMaterial.SetInt("compensate_exposure", 0);
            sphere.GetComponent<MeshRenderer>().enabled = light.invisible == 0;
            return sphere;
        }

        if (lights.ContainsKey(light.name)) {
            lightData = lights[light.name];
            lightData.cbLight = light;
            if (action == Action.Delete) {
                UnityEngine.Object.Destroy(lightData.unityLight); 
                lights.Remove(light.name);
                DeleteEmissionShape(sphereName);
                return;
            } else {
                hdLightType = lightData.unityLight.GetComponent<HDAdditionalLightData>();
                lightType = lightData.unityLight.GetComponent<Light>();
            }
        } else {
            lightData.unityLight = new GameObject(light.name);
            hdLightType = lightData.unityLight.AddComponent<HDAdditionalLightData>();
            hdLightType.lightUnit = LightUnit.Lumen;
            lightType = lightData.unityLight.GetComponent<Light>();
            lightType.transform.parent = parentGo.transform;

            lights[light.name] = lightData;
        }

        hdLightType.type = HDLightType.Point;
        lightType.enabled = light.enabled == 1;
        // Only position is copied: a point light needs no rotation, and scale is already folded
        // into the radius.
        hdLightType.transform.localPosition = Convert.Vector(light.transform.position);
        hdLightType.color = Convert.Color(light.color).gamma;
        hdLightType.intensity = lightIntensityLumens;
        float offset = Mathf.Sqrt(lightIntensityLumens / 1000f);
        lightData.metersRange = sphereRadius + offset;
        lights[light.name] = lightData;
        // Radius 0.1 and 1000 lumens at metersScale 1 give (0.1 + 1) × 40 = 44. The range never
        // goes below 20.
        hdLightType.range = Mathf.Max(20, metersScale * lightData.metersRange * 40); // HDRP seems to fade out after half range
        if (light.castShadows == 1) {
            hdLightType.SetShadowResolution(256);
            hdLightType.EnableShadows(true);
            hdLightType.shadowUpdateMode = ShadowUpdateMode.OnDemand;
            hdLightType.lightShadowRadius = lightData.metersRange;
        } else {
            hdLightType.EnableShadows(false);
        }
        // Tests the unscaled radius. A zero radius or a disabled light removes any existing bulb.
        if (light.shpereRadius > 0 && light.enabled == 1) {
            createOrUpdateSphere(lightType.color);
        } else {
            DeleteEmissionShape(sphereName);
        }
    }

    /// <summary>
    /// Units 0 multiplies non-infinite lights by metersScale². Units 1 and 3 divide by colour
    /// intensity and UnitPower and apply photometricScale. Units 2 and 4 divide by colour, apply
    /// photometricScale and multiply by metersScale². Units 3 and 4 are first multiplied by 683,
    /// and any other unit skips straight to the final factor.
    /// </summary>
    private float CalculateLightMult(PhotoLightParams light) {
        int units = light.Units;
        float intensity = light.Intensity;
        var color = light.Color.Intensity();
        if (units == 3/* luminous Intensity */ || units == 4 /* luminous power */) intensity *= 683; // LightMult in Lux/steradian
        switch (units) {
            case 0: // default (image)
                if (!light.IsInfinite) intensity *= metersScale * metersScale; // same code for omni/spot/plane lights
                break;
            case 1: // watts
            case 3: //  luminous Intensity
                // Note that both the irradiance (W/m^2) and the luminous Intensity are divided by the area of the light-emitting surface (m2) - for point-like lights (like omni
                // or spot) such area is considered to be 1.0
                // http://help.autodesk.com/view/3DSMAX/2015/ENU/?guid=__files_GUID_BE9C420D_B7AE_42ED_81D5_E0CCE00D4DA5_htm
                if (color > 0f) intensity /= color;
                // The colour division just above is skipped when colour intensity is not positive,
                // so a black colour causes no division by zero.
                intensity *= photometricScale;
                if (light.IsInfinite) intensity /= (metersScale * metersScale);
                intensity /= light.UnitPower;
                break;
            case 2: // irradiance
            case 4: // luminous power
                if (color > 0f) intensity /= color;
                intensity *= photometricScale;
                intensity *= metersScale * metersScale;
                break;
            default:
                break;
        }
        return intensity * light.VRay2UnityFactor;
    }
    /// <summary>
    /// Either the material or the scene object may be absent; whichever exists is destroyed.
    /// </summary>
    private void DeleteEmissionShape(string name) {
        if (materials.ContainsKey(name)) {
            GameObject.Destroy(materials[name]);
            materials.Remove(name);
        }
        var emit = GameObject.Find(name);
        if (emit != null) {
            GameObject.Destroy(emit);
        }
    }

    /// <summary>
    /// Toggles shadows only on the earliest-added directional light still tracked. Does nothing
    /// when there is none.
    /// </summary>
    public void enableFirstDirectLightShadowsIfExist(bool enable) {
        if (directLights.Count > 0) {
            lights[directLights[0]].unityLight.GetComponent<HDAdditionalLightData>().EnableShadows(enable);
        }
    }
}

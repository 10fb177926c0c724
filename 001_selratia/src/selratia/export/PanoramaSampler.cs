/*
 * Captures six square colour arrays from one camera by turning it through four level headings and
 * then two vertical turns, and maps any direction to a colour by choosing the face of its dominant
 * axis and reading the nearest pixel there. Capture must run before any Sample call, because the
 * faces array is null until then. Sample reads faces 0 to 3 for +z, +x, -z and -x and faces 4 and
 * 5 for -y and +y, with face 0 being the camera's heading at capture time. SampleCubeFace uses
 * Sample to build a new face for any orientation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace selratia.export
{
    using Camera = UnityEngine.Camera;
    public class PanoramaSampler
    {
        private readonly CameraController camController;
        private readonly Camera cam;

        private delegate Color texture2DFunc(Color[] pixels, Vector2 uv);

        private readonly int cubemapFaceSize;
        private readonly texture2DFunc texture2D;

        public PanoramaSampler(CameraController camController, int cubemapFaceSize, bool filter = true)
        {
            this.camController = camController;
            this.cam = this.camController.GetComponent<Camera>();
            this.cubemapFaceSize = cubemapFaceSize;
            if (filter)
            {
                texture2D = texture2DNearest;
            }
            else
            {
                texture2D = texture2DNearest;
            }
        }

        /// <summary>
        /// Six row-major arrays of cubemapFaceSize² colours, filled by Capture in the index order
        /// Sample reads them.
        /// </summary>
        private Color[][] faces;

        /// <summary>
        /// Copies the pixels into a managed array and destroys the texture at once, so repeated
        /// captures leave no textures alive; rows keep the GetPixels order, bottom to top.
        /// </summary>
        private Color[] doCapture(Rect rect, int accumulate)
        {
            var t = camController.Capture(rect, accumulate);
            var p = t.GetPixels();

            GameObject.Destroy(t);
            return p;
        }

        public System.Collections.IEnumerator Capture(int accumulate)
        {
            float savedFOV = cam.fieldOfView;
            Rect savedRect = cam.rect;
            Vector3 savedEulers;
            Rect subrect;
            {
                var q = cam.transform.localRotation;
                savedEulers = q.eulerAngles;
            }

            faces = new Color[6][];
            subrect = new Rect
            {
                x = 0,
                y = 0,
                width = cubemapFaceSize,
                height = cubemapFaceSize
            };
            // Each face gets a 90-degree view so that it spans the -1..1 range on its other two
            // axes that Sample's projection produces.
            cam.fieldOfView = 90;
            cam.rect = new Rect
            {
                x = 0,
                y = 0,
                width = 1,
                height = 1
            };

            // Pitch and roll are dropped so the four side faces are level around the saved
            // heading; each 90-degree world yaw step moves from face 0 to face 3, and after four
            // steps the camera faces the heading again.
            cam.transform.localRotation = Quaternion.Euler(0, savedEulers.y, 0);

            for (int i = 0; i < 4; i++)
            {
                faces[i] = doCapture(subrect, accumulate);
                cam.transform.Rotate(new Vector3(0, 90, 0), Space.World);
            }

            // Face 5 is taken after a further 180-degree turn from face 4, so the two look in
            // opposite directions.
            cam.transform.Rotate(new Vector3(90, 0, 0), Space.Self);
            faces[4] = doCapture(subrect, accumulate);

            cam.transform.Rotate(new Vector3(180, 0, 0), Space.Self);
            faces[5] = doCapture(subrect, accumulate);

            cam.fieldOfView = savedFOV;
            cam.rect = savedRect;
            cam.transform.localRotation = Quaternion.Euler(savedEulers);

            return null;
        }

        /// <summary>
        /// Latitude and longitude are in radians: lat 0, lon 0 gives (0, 0, 1), the centre of face
        /// 0; lon π/2 gives +x on face 1; lat π/2 gives +y on face 5.
        /// </summary>
        public Color Sample(float lat, float lon)
        {
            float x = Mathf.Cos(lat) * Mathf.Sin(lon);
            float y = Mathf.Sin(lat);
            float z = Mathf.Cos(lat) * Mathf.Cos(lon);
            return Sample(x, y, z);
        }

        public Color Sample(Vector3 direction)
        {
            return Sample(direction.x, direction.y, direction.z);
        }

        /// <summary>
        /// The component with the largest magnitude picks the face, with ties going to x before y
        /// and y before z. The other two components are divided by that magnitude to get -1..1,
        /// then shifted to 0..1. For (1, 0.5, 0), x wins and a = 1, so uv = (0.5, 0.75) on face 1.
        /// </summary>
        public Color Sample(float x, float y, float z)
        {
            Vector2 uv;
            float a;

            Color c;

            if (Mathf.Abs(x) >= Mathf.Abs(y) && Mathf.Abs(x) >= Mathf.Abs(z))
            {
                if (x < 0)
                {
                    a = -1.0f / x;
                    uv.x = (z * a + 1.0f) / 2.0f;
                    uv.y = (y * a + 1.0f) / 2.0f;
                    c = texture2D(faces[3], uv);
                }
                else
                {
                    a = 1.0f / x;
                    uv.x = (-z * a + 1.0f) / 2.0f;
                    uv.y = (y * a + 1.0f) / 2.0f;
                    c = texture2D(faces[1], uv);
                }
            }
            else if (Mathf.Abs(y) >= Mathf.Abs(z))
            {
                if (y < 0)
                {
                    a = -1.0f / y;
                    uv.x = (x * a + 1.0f) / 2.0f;
                    uv.y = (z * a + 1.0f) / 2.0f;
                    c = texture2D(faces[4], uv);
                }
                else
                {
                    a = 1.0f / y;
                    uv.x = (x * a + 1.0f) / 2.0f;
                    uv.y = (-z * a + 1.0f) / 2.0f;
                    c = texture2D(faces[5], uv);
                }
            }
            else
            {
                if (z < 0)
                {
                    a = -1.0f / z;
                    uv.x = (-x * a + 1.0f) / 2.0f;
                    uv.y = (y * a + 1.0f) / 2.0f;
                    c = texture2D(faces[2], uv);
                }
                else
                {
                    a = 1.0f / z;
                    uv.x = (x * a + 1.0f) / 2.0f;
                    uv.y = (y * a + 1.0f) / 2.0f;
                    c = texture2D(faces[0], uv);
                }
            }

            return c;
        }

        /// <summary>
        /// Rows are spread over worker threads, and each thread writes only its own row. Pixel (i,
        /// v) becomes the direction (i - half, v - half, half), a 90-degree frustum along +z, which
        /// MultiplyVector rotates by cameraTransform and ignores translation. With size 4, half is
        /// 2 and x runs from -2 to 1. The size parameter sets the output grid while lookups still
        /// use the captured size, so pixels needs at least size² entries.
        /// </summary>
        public void SampleCubeFace(int cubemapFaceSize, Matrix4x4 cameraTransform, Color[] pixels)
        {
            int halfSize = cubemapFaceSize / 2;
            Parallel.For(0, cubemapFaceSize, (v) =>
            {
                for (int i = 0; i < cubemapFaceSize; i++)
                {
                    Vector3 sampleDirection = new Vector3(i - halfSize, (v - halfSize), halfSize);
                    sampleDirection.Normalize();
                    pixels[v * cubemapFaceSize + i] = this.Sample(cameraTransform.MultiplyVector(sampleDirection));
                }
            });
        }

        private Color texture2DLinear(Color[] pixels, Vector2 uv)
        {
            Vector2 lookupCoords = uv * (cubemapFaceSize - 1);

            Vector2 p0 = new Vector2(lookupCoords.x - Mathf.Floor(lookupCoords.x) - 0.5f, lookupCoords.y - (Mathf.Floor(lookupCoords.y)) - 0.5f);
            Vector2 d = new Vector2(Mathf.Ceil(p0.x), Mathf.Ceil(p0.y));
            Vector2 e0 = new Vector2(d.x, 0f);
            Vector2 e1 = new Vector2(0f, d.y);

            Color c0 = getPixel(pixels, lookupCoords);
            Color c1 = getPixel(pixels, lookupCoords + e0);
            Color c2 = getPixel(pixels, lookupCoords + e1);
            Color c3 = getPixel(pixels, lookupCoords + d);

            float w0 = 1f - p0.magnitude;
            float w1 = 1f - (p0 - e0).magnitude;
            float w2 = 1f - (p0 - e1).magnitude;
            float w3 = 1f - (p0 - d).magnitude;

            float a = w0 + w1 + w2 + w3;

            return (c0 * (w0 / a)) + (c1 * (w1 / a)) + (c2 * (w2 / a)) + (c3 * (w3 / a));
        }

        /// <summary>
        /// Scales uv to pixel coordinates, which getPixel clamps and truncates: with size 512, uv
        /// (0.5, 0.75) becomes (255.5, 383.25) and reads row 383, column 255.
        /// </summary>
        private Color texture2DNearest(Color[] pixels, Vector2 uv)
        {
            Vector2 lookupCoords = uv * (cubemapFaceSize - 1);
            return getPixel(pixels, lookupCoords);
        }

        private Color getPixel(Color[] pixels, Vector2 coords)
        {
            coords.x = Mathf.Clamp(coords.x, 0, cubemapFaceSize - 1);
            coords.y = Mathf.Clamp(coords.y, 0, cubemapFaceSize - 1);

            return (pixels[(int)coords.y * cubemapFaceSize + (int)coords.x]);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Unity.GameEngine
{
    /// <summary>Покажите все виды моделей прикованных материалов для пред-компиляции в пред-рендере.
    /// В данный момент все шейдеры компилируются в рантайм - в момент рендера.</summary>
    public class MaterialWarmUp
    {
        private const int TextureSize = 32;
        /// <summary>
        /// The camera sits far from the origin so the warm-up quad stays away from ordinary scene
        /// content.
        /// </summary>
        private static readonly Vector3 CameraWorldPosition = new Vector3(0, 1000, -1000); // Bug with ortho + Camera.farClipPlane
        private static readonly Quaternion CameraWorldRotation = Quaternion.Euler(-90, 0, 0);
        /// <summary>
        /// Reused buffer for GetComponentsInChildren; it is overwritten on every call, so it holds
        /// only the last object's renderers.
        /// </summary>
        private static readonly List<Renderer> AllRenderer = new List<Renderer>(64);
        /// <summary>
        /// Remembers every material ever added so a material is queued for warm-up at most once,
        /// even after the queue is cleared.
        /// </summary>
        private static readonly HashSet<Material> AllMaterials = new HashSet<Material>();
        private static readonly List<Material> MaterialsToRender = new List<Material>(64);
        private static RenderTexture _renderTexture;
        private static GameObject _root;
        private static Camera _camera;

        public static bool Busy { get; private set; }

        /// <summary>Соберите все используемые материалы с объекта</summary>
        public static void CollectMaterialsFromObject(GameObject obj)
        {
            // A null object adds nothing.
            if (obj == null) return;

            // Если есть рендер, то get-им список его материалов
            obj.GetComponentsInChildren(true, AllRenderer);
            // Материалы добавляем в список
            for (int index = 0; index < AllRenderer.Count; index++)
            {
                var r = AllRenderer[index];
                if (r == null) continue;
                // sharedMaterials is read instead of materials so that no per-renderer material
                // copies are created just to be warmed up.
                foreach (var sharedMaterial in r.sharedMaterials)
                    AddMaterial(sharedMaterial);
            }
        }

        /// <summary>Добавить материал</summary>
        public static void AddMaterial(Material material)
        {
            // Null and already-seen materials are skipped, so MaterialsToRender holds no
            // duplicates.
            if (material == null || !AllMaterials.Add(material))
                return;

            MaterialsToRender.Add(material);
        }

        public static void WarmUp()
        {
            // The finally block always clears Busy and hides and empties the root, even when
            // rendering throws.
            try
            {
                Busy = true;

                Init();

                // Создаём все материалы на невидимых квадратах
                CreateQuad(MaterialsToRender.ToArray());
                // Materials are consumed once rendered; a later WarmUp renders only materials
                // added after this point.
                MaterialsToRender.Clear();

                _root.SetActive(true);
                // One manual render draws every queued material in a single frame, which can stall
                // that frame when the list is long.
                _camera.Render();
            }
            finally
            {
                Busy = false;

                DoneRender();
            }
        }

        /// <summary>Warm up shaders with fixed block. Slower total but avoid freeze.</summary>
        public static System.Collections.IEnumerator WarmUpBlocks(bool printLogs = false, int blockSize = 20)
        {
            Busy = true;

            Init();

            var sb = new StringBuilder();
            var materials = new Material[blockSize];
            var index = 0;
            // Each pass renders one block of blockSize materials, then yields a frame. Unlike
            // WarmUp, this never clears MaterialsToRender, and Busy stays set if the coroutine is
            // stopped early.
            while (index < MaterialsToRender.Count)
            {
                sb.Length = 0;
                for (var subIndex = 0; subIndex < blockSize; subIndex++)
                {
                    // Пустышки в материале не допускается - отображается как magenta
                    materials[subIndex] = MaterialsToRender[index < MaterialsToRender.Count ? index : MaterialsToRender.Count - 1];

                    if (printLogs)
                        sb.Append(",").Append(materials[subIndex].name);

                    index++;
                }
                if (printLogs)
                    Debug.Log("Do prerender " + sb);

                // Создаём все материалы на невидимых квадратах
                CreateQuad(materials);

                _root.SetActive(true);
                _camera.Render();
                yield return null;
            }

            Busy = false;

            DoneRender();
        }

        public static void Clear()
        {
            DoneRender();
            MaterialsToRender.Clear();
            AllRenderer.Clear();
        }

        private static void Init()
        {
            // Рут
            if (_root == null)
            {
                _root = new GameObject("MaterialWarmUp");
                _root.transform.position = CameraWorldPosition;
                _root.transform.rotation = CameraWorldRotation;
            }

            // Камера
            if (_camera == null)
            {
                _camera = _root.AddComponent<Camera>();
                _camera.useOcclusionCulling = false;
                // Only depth is cleared, so the target's colour is never reset; the image itself
                // is not used.
                _camera.clearFlags = CameraClearFlags.Depth;
                // Mask 1 is layer 0, the layer CreatePrimitive gives the quad.
                _camera.cullingMask = 1;
                _camera.forceIntoRenderTexture = true;
                _camera.opaqueSortMode = UnityEngine.Rendering.OpaqueSortMode.NoDistanceSort;
            }

            // Render Target Texture. Без него не грузится материалл. Проявится freez.
            if (_renderTexture == null || !_renderTexture.IsCreated())
            {
                var oldRenderTexture = _renderTexture;

                // http://forum.unity3d.com/threads/unity-4-3-spams-me-with-this-line-cannot-grab-image-device-is-lost.201643/#post-1443104
                // camera warning fixed
                _camera.targetTexture = null;

                _renderTexture = new RenderTexture(TextureSize, TextureSize, 16);

                _camera.targetTexture = _renderTexture;

                // The old texture is released only after the camera has its new target.
                if (oldRenderTexture != null)
                    oldRenderTexture.Release();
            }
        }

        private static void DoneRender()
        {
            if (_root == null)
            {
                return;
            }

            _root.SetActive(false);

            // Mesh clearing (reset all to defaults)
            // Remove all childs
            var child = _root.transform;
            var count = child.childCount;
            // Children are walked from the last index down so removal never shifts the indices
            // still to visit. Destroy is deferred to the end of the frame, so childCount does not
            // fall until then.
            while (count-- > 0)
                UnityEngine.Object.Destroy(child.GetChild(count).gameObject);
        }

        /// <summary>Создайте мешки квадратов с указанными материалами.
        /// Если координаты в первоначальном состоянии (нулевой), то мы не бачим мешок.
        /// Если координаты на расстоянии от камеры но за её границами то мы не бачим мешок.
        /// Следовательно что ето не рендерится и GPU не трогает их, а следовательно что ето не попадает в кулинг.
        /// Но при этом система распознает ето как меш, и мешрендерер, и также распознает ето как материалл, то есть этого достаточно
        /// чтобы прогрузить меши, мешерендерер, материалы так же и текстуры.</summary>
        private static void CreateQuad(Material[] materials)
        {
            // When a quad already exists it is reused with the new materials, which avoids
            // creating a primitive for every block.
            if (_root.transform.childCount > 0)
            {
                // ссылка на существующий меш
                _root.transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterials = materials;
                return;
            }

            var quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
            var reactTransform = quad.transform;
            reactTransform.SetParent(_root.transform, false);
            // Five units in front of the camera puts the quad inside the view so it is drawn.
            reactTransform.localPosition = new Vector3(0f, 0f, 5f);

            // Убираем коллайдер
            UnityEngine.Object.Destroy(quad.GetComponent<Collider>());

            // Выключаем ненужные функции
            var meshRenderer = quad.GetComponent<MeshRenderer>();
            meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            meshRenderer.receiveShadows = false;
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // A quad has one submesh, so materials past the first are drawn over that same
            // submesh.
            meshRenderer.sharedMaterials = materials;
        }
    }
}

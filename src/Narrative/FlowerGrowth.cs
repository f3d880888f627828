/*
 * Grows the flower mesh from a 0..1 value by rebuilding it through FlowerModel.BuildFlower into a
 * runtime mesh this component owns. Emission is pushed through a MaterialPropertyBlock and
 * rechecked every LateUpdate, but the block is written only when the balance value changes.
 * Rebuilds are throttled to changes of at least 0.003, except at the two ends.
 */
using LastRide.Core;
using LastRide.ProcGen;
using LastRide.ProcGen.Models;
using UnityEngine;

namespace LastRide.Narrative
{
    /// <summary>
    /// Растущий цветок: меш перестраивается от степени роста 0..1 через
    /// <see cref="FlowerModel.BuildFlower"/>, эмиссия материала берётся из
    /// <see cref="FinaleSettings.flowerEmission"/> — баланс меняется без третьего материала.
    /// </summary>
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public sealed class FlowerGrowth : MonoBehaviour
    {
        private static readonly int EmissionIntensity = Shader.PropertyToID("_EmissionIntensity");

        public Material material;

        private Mesh _mesh;
        private MeshBuilder _builder;
        private MaterialPropertyBlock _block;
        /// <summary>
        /// -1 means nothing has been built yet; growth is clamped to 0..1, so it can never match
        /// this.
        /// </summary>
        private float _built = -1f;
        private float _emission = -1f;

        /// <summary>Текущая степень роста (диагностика и проверка сборки).</summary>
        public float Growth01 { get; private set; }

        private void Awake()
        {
            _mesh = new Mesh { name = "Flower_Growing" };
            _mesh.MarkDynamic(); // перестраивается в рантайме
            GetComponent<MeshFilter>().sharedMesh = _mesh;
            if (material != null) GetComponent<MeshRenderer>().sharedMaterial = material;
            _builder = new MeshBuilder();
            _block = new MaterialPropertyBlock();
            ApplyEmission();
            SetGrowth(0f);
        }

        private void OnDestroy()
        {
            // The mesh was created here at runtime, so it is destroyed with the component.
            if (_mesh != null) Destroy(_mesh);
        }

        private void LateUpdate()
        {
            ApplyEmission();
        }

        private void ApplyEmission()
        {
            var gm = GameManager.Instance;
            // Falls back to 0.25 when no GameManager or balance is available.
            float e = (gm != null && gm.Balance != null) ? gm.Balance.finale.flowerEmission : 0.25f;
            if (Mathf.Approximately(e, _emission)) return;
            _emission = e;
            var r = GetComponent<MeshRenderer>();
            r.GetPropertyBlock(_block);
            _block.SetFloat(EmissionIntensity, e);
            r.SetPropertyBlock(_block);
        }

        /// <summary>Перестроить меш под степень роста 0..1.</summary>
        public void SetGrowth(float growth01)
        {
            growth01 = Mathf.Clamp01(growth01);
            Growth01 = growth01;
            // Example: with 0.5 built, a request for 0.502 is skipped and 0.504 rebuilds. A
            // request for 1 after 0.999 rebuilds because it is an end value, and repeating 1 stops
            // at the equality check.
            bool atEnd = growth01 <= 0f || growth01 >= 1f;
            // крайние значения (0,1) — только при смене; промежуточные — с шагом 0.3%
            if (_built >= 0f && !atEnd && Mathf.Abs(growth01 - _built) < 0.003f) return;
            if (_built == growth01) return;
            _built = growth01;
            FlowerModel.BuildFlower(growth01, _builder);
            // An empty build clears the mesh instead of writing zero vertices.
            if (_builder.VertexCount == 0) _mesh.Clear();
            else _builder.WriteTo(_mesh);
        }
    }
}

/*
 * Bends a TextMeshPro text along an animation curve by lifting and rotating each visible
 * character's quad. Start clamps the curve and, in play mode only, registers RebuildText for
 * layout changes, then rebuilds once after the end of the frame. Update rebuilds only while
 * _canUpdate is set; OnEnable sets that flag and each rebuild that reaches the end clears it.
 */
using UnityEngine;
using System.Collections;
using TMPro;

namespace Valdaro.UI {
	/// <summary>
	/// Example of a advanced vertex modifier script.
	/// </summary>
	[ExecuteInEditMode]
	public class WarpTextExample : MonoBehaviour
	{
		[JetBrains.Annotations.UsedImplicitly]
		[SerializeField]
		private float _curveScale;
		[JetBrains.Annotations.UsedImplicitly]
		[SerializeField]
		private AnimationCurve _vertexCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.25f, 2.0f), new Keyframe(0.5f, 0), new Keyframe(0.75f, 2.0f), new Keyframe(1, 0f));
		[JetBrains.Annotations.UsedImplicitly]
		[SerializeField]
		private TMP_Text _textComponent;

		private bool _canUpdate;

		[JetBrains.Annotations.UsedImplicitly]
		private IEnumerator Start()
		{
			// Clamping makes sample positions outside 0..1, such as the look-ahead just past the
			// right edge, take the end keyframe values.
			_vertexCurve.preWrapMode = WrapMode.ClampForever;
			_vertexCurve.postWrapMode = WrapMode.ClampForever;

			// Unity needs one frame before it realizes we called ForceMeshUpdate
			if(!Application.isPlaying)
				yield break;

			_textComponent.RegisterDirtyLayoutCallback(RebuildText);

			yield return new WaitForEndOfFrame();
			RebuildText();
		}

		private void OnEnable() {
			_canUpdate = true;
		}

		[JetBrains.Annotations.UsedImplicitly]
		private void OnDestroy()
		{
			// The text outlives this component, so the callback registered in Start goes with it.
			if (_textComponent != null)
				_textComponent.UnregisterDirtyLayoutCallback(RebuildText);
		}

		[JetBrains.Annotations.UsedImplicitly]
		private void Update()
		{
			if (_canUpdate)
				RebuildText();
		}

		private void RebuildText()
		{
			if (_textComponent == null)
				return;

			// Regenerating the mesh from the text first means every rebuild starts from unwarped
			// vertices, so warps never pile up.
			_textComponent.ForceMeshUpdate();
			var textInfo = _textComponent.textInfo;

			int characterCount = textInfo.characterCount;

			if (characterCount == 0)
				return;

			float boundsMinX = _textComponent.bounds.min.x;
			float boundsMaxX = _textComponent.bounds.max.x;

			for (int i = 0; i < characterCount; i++)
			{
				if (!textInfo.characterInfo[i].isVisible)
					continue;

				int vertexIndex = textInfo.characterInfo[i].vertexIndex;
				int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;

				Vector3[] vertices = textInfo.meshInfo[materialIndex].vertices;

				// The average x of vertices 0 and 2 gives the character's horizontal centre,
				// placed on its baseline; this point acts as the pivot.
				var midBaseline = (Vector3)new Vector2((vertices[vertexIndex + 0].x + vertices[vertexIndex + 2].x) / 2, textInfo.characterInfo[i].baseLine);

				// Moving the quad so the pivot sits at the origin makes the later rotation turn
				// the character about its own baseline centre.
				vertices[vertexIndex + 0] += -midBaseline;
				vertices[vertexIndex + 1] += -midBaseline;
				vertices[vertexIndex + 2] += -midBaseline;
				vertices[vertexIndex + 3] += -midBaseline;

				var boundsScale = (boundsMaxX - boundsMinX);
				// Maps the pivot to 0..1 across the text bounds. For example, a character a
				// quarter of the way across samples 0.25, which on the default curve gives 2 ×
				// _curveScale.
				var offsetToMidBaseline = (midBaseline.x - boundsMinX) / boundsScale;
				float offsetY = _vertexCurve.Evaluate(offsetToMidBaseline) * _curveScale;

				const float lookAheadScale = 0.0001f;
				// Sampling the curve a tiny step further right gives a second point, and the
				// direction between the two points is the local slope.
				var offsetToMidBaselineLookAhead = offsetToMidBaseline + lookAheadScale;
				// This could cause issues when overflowing with no margin.
				var lookAheadOffsetY = _vertexCurve.Evaluate(offsetToMidBaselineLookAhead) * _curveScale;

				var horizontal = new Vector3(1, 0, 0);
				var tangent = new Vector3(offsetToMidBaselineLookAhead * boundsScale + boundsMinX, lookAheadOffsetY) - (new Vector3(midBaseline.x, offsetY));
				// Acos of the dot product with the unit x axis gives the slope angle, in the range
				// 0..180 degrees.
				var angle = Mathf.Acos(Vector3.Dot(horizontal, tangent.normalized)) * Mathf.Rad2Deg;
				// If the slope was negative, flip the angle since Acos returns in [0,180]
				var vectorCross = Vector3.Cross(horizontal, tangent);
				angle = vectorCross.z > 0 ? angle : 360 - angle;
				// A single matrix rotates the quad by the slope angle and lifts it by the curve
				// height.
				var matrix = Matrix4x4.TRS(new Vector3(0, offsetY, 0), Quaternion.Euler(0, 0, angle), Vector3.one);

				vertices[vertexIndex + 0] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 0]);
				vertices[vertexIndex + 1] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 1]);
				vertices[vertexIndex + 2] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 2]);
				vertices[vertexIndex + 3] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 3]);

				// Adding the pivot back returns the transformed quad to its place in the line.
				vertices[vertexIndex + 0] += midBaseline;
				vertices[vertexIndex + 1] += midBaseline;
				vertices[vertexIndex + 2] += midBaseline;
				vertices[vertexIndex + 3] += midBaseline;
			}

			// Pushes the edited vertices to the mesh, then clears the flag so Update stops
			// rebuilding until OnEnable or the layout callback triggers another rebuild.
			_textComponent.UpdateVertexData();
			_canUpdate = false;
		}
	}
}

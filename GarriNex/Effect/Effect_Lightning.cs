/*
 * Draws jittery line-renderer bolts from lightningRoot to every receiver between FireBegin and
 * FireEnd. FireBegin rebuilds branchesPerReceiver child LineRenderers per receiver, and FireEnd
 * destroys them. While playing, Update re-randomises every vertex lightningFrequency times per
 * second. Renderers are used in receiver-major order, so receiver r owns indices
 * r*branchesPerReceiver through r*branchesPerReceiver+branchesPerReceiver-1.
 */
using UnityEngine;

namespace GarriNex
{
	namespace Effect
	{
		public class Effect_Lightning : Effect_DoubleEventBase
		{
			public Material lightningMaterial;
			public int branchesPerReceiver = 1;
			/// <summary>
			/// Each renderer gets this many vertices. The first is the root, the last is the
			/// receiver, and the ones in between are points along the line.
			/// </summary>
			public int sectionsPerBranch = 10;
			public float lightningBoltJitter = 5f;
			public float lightningWidth = 1f;
			/// <summary>
			/// Redraws per second; 60 means the vertices are re-randomised every 1/60 s.
			/// </summary>
			public float lightningFrequency = 60;
			public Transform lightningRoot;
			public GameObject [] lightningReceivers;

			private LineRenderer[] lineRenderers;
			private float timeCount = 0.0f;
			private bool	playing = false;

			public override void FireBegin () {
				InitialiseLineRenderers();
				this.playing = true;
			}

			/// <summary>
			/// Stops the updates and destroys every LineRenderer object under lightningRoot.
			/// </summary>
			public override void FireEnd () {
				this.playing = false;
				lineRenderers = lightningRoot.GetComponentsInChildren<LineRenderer>();
				if(lineRenderers != null)
				{
					for(int i = 0; i < lineRenderers.Length; i++) 
					{
						DestroyImmediate(lineRenderers[i].gameObject);     
					}
					lineRenderers = null;
				}
			}

			/// <summary>
			/// Moves only the first receiver.
			/// </summary>
			public	void SetReceiver(Vector3 pos) {
				lightningReceivers[0].transform.position = pos;
			}

			public override void Update () {
				base.Update ();

				if( !Application.isPlaying ) return;

				if( !playing ) return;

				timeCount += Time.deltaTime;

				// The counter resets only when a redraw happens, so the time left over past the
				// interval is dropped.
				if(timeCount < 1.0f/lightningFrequency) return;

				timeCount = 0.0f;

				int lineRenderersIndex = 0;

				for (int Rec = 0; Rec < lightningReceivers.Length; Rec++) {
					// Splits the root-to-receiver span into sectionsPerBranch steps. For example,
					// root (0,0,0), receiver (10,0,0) and 10 sections give a step of (1,0,0) and
					// inner points at x = 1 through 8, while the last vertex, index 9, is the
					// jittered receiver.
					Vector3 totalLineSplit = (lightningReceivers [Rec].transform.position - lightningRoot.position) / (float)sectionsPerBranch;
					Vector3[] linePosition = new Vector3[sectionsPerBranch];
					for (int i = 1; i < linePosition.Length - 1; i++) {
						linePosition [i] = lightningRoot.position + (totalLineSplit * (float)i);
					}
					for (int branches = 0; branches < branchesPerReceiver; branches++) {
						// Missing renderers are skipped, but the index still advances so the
						// slot-to-receiver mapping holds.
						if( lineRenderers [lineRenderersIndex]) {
							lineRenderers [lineRenderersIndex].SetPosition (0, lightningRoot.position);
							lineRenderers [lineRenderersIndex].SetPosition (linePosition.Length - 1, AddVectorJitter (lightningReceivers [Rec].transform.position, lightningBoltJitter));
							lineRenderers [lineRenderersIndex].SetWidth (lightningWidth, lightningWidth);
							for (int i = 1; i < sectionsPerBranch - 1; i++) {
								lineRenderers [lineRenderersIndex].SetPosition (i, AddVectorJitter (linePosition [i], lightningBoltJitter));
							}
						}
						lineRenderersIndex++;
					}
				}
			}

			/// <summary>
			/// Offsets each axis by a uniform random amount in [-jitter, jitter].
			/// </summary>
			public Vector3	AddVectorJitter(Vector3 vector, float jitter) {
				vector += Vector3.left * Random.Range(-jitter, jitter);
				vector += Vector3.up * Random.Range(-jitter, jitter);
				vector += Vector3.forward * Random.Range(-jitter, jitter);
				return vector;
			}

			// Spawn in all of the line renderers
			public void InitialiseLineRenderers() {
				// Existing children are destroyed first, so repeated FireBegin calls do not stack
				// up renderers.
				lineRenderers = lightningRoot.GetComponentsInChildren<LineRenderer>();
				if(lineRenderers != null)
				{
					for(int i = 0; i < lineRenderers.Length; i++) 
					{
						DestroyImmediate(lineRenderers[i].gameObject);     
					}
					lineRenderers = null;
				}
				// Creates branchesPerReceiver*lightningReceivers.Length renderer objects, matching
				// the indices Update walks.
				for (int i = 0; i < branchesPerReceiver * lightningReceivers.Length; i++) {
					GameObject newLineRenderer = new GameObject ();
					newLineRenderer.transform.parent = lightningRoot;
					newLineRenderer.name = "Line Renderer " + (i + 1);
					newLineRenderer.AddComponent<LineRenderer> ();
				}

				lineRenderers = lightningRoot.GetComponentsInChildren<LineRenderer>();

				for (int i = 0; i < lineRenderers.Length; i++) {
					lineRenderers[i].castShadows = false;
					lineRenderers[i].receiveShadows = false;
					lineRenderers[i].material = lightningMaterial;
					// The vertex count must equal sectionsPerBranch, because Update writes indices
					// 0 through sectionsPerBranch-1.
					lineRenderers[i].SetVertexCount( sectionsPerBranch );
					lineRenderers[i].SetWidth (lightningWidth, lightningWidth);
				}
			}

			void InitialiseLights() {
			}

			void RandomiseLights()
			{
			}

		}
	}
}

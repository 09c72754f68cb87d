/*
 * Shows one horizontal bar as three consecutive segments, each a SpriteGauge, sized by three
 * values' shares of their total. Setup computes the shares, stretches each segment's x scale to
 * its share of a fixed width, then calls Init to lay the segments end to end and toggle the
 * dividers between them. SetGaugeNow and SetGauge then spread one overall fill fraction over the
 * segments in order.
 */
using UnityEngine;

namespace TelteLor.UI
{
	public class ThreeColorGauge : MonoBehaviour
	{
		public SpriteGauge[] gauges;
		public Texture[] tex_gauge;
		private int total_value;
		public Transform[] line_gap;
		private byte[] gauge_type;
		private Vector3[] scale_value = new Vector3[3];
		private float[] gauges_ratio = new float[3];
		/// <summary>
		/// Negative until the first Setup caches the summed x scales, so later calls share out the
		/// original width rather than an already rescaled one.
		/// </summary>
		private float total_width = -1f;

		public enum AlignH
		{
			Left,
			Right,
			Center
		}

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
		}

		public void UpdateDataNow()
		{
			Init();
		}

		public void Init()
		{
			Vector3 pos = new Vector3(0, 0, 0);
			float _x = 0;

			// Each segment starts where the previous one ends, offset by twice its x scale; a
			// divider shows only if the next segment has a non-zero share.
			gauges[0].gameObject.transform.localPosition = Vector3.zero;
			_x += gauges[0].transform.localScale.x*2f;
			pos.Set(_x, 0, 0);
			if (line_gap.Length > 0 && line_gap[0] != null)
			{
				if (gauges_ratio[1] > 0f)
				{
					line_gap[0].gameObject.SetActive(true);
					line_gap[0].gameObject.transform.localPosition = pos;
				}
				else
					line_gap[0].gameObject.SetActive(false);
			}
			gauges[1].gameObject.transform.localPosition = pos;		
			_x += gauges[1].transform.localScale.x*2f;
			pos.Set(_x, 0, 0);
			if (line_gap.Length > 1 && line_gap[1] != null)
			{
				if (gauges_ratio[2] > 0f)
				{
					line_gap[1].gameObject.SetActive(true);
					line_gap[1].gameObject.transform.localPosition = pos;
				}
				else
					line_gap[1].gameObject.SetActive(false);
			}
			gauges[2].gameObject.transform.localPosition = pos;		
		}

		public void Setup(byte[] g_type, int value1, int value2, int value3)
		{
			total_value = value1 + value2 + value3;

			if (g_type != null)
			{
				SetGaugeType(g_type);
				// With all three types equal, the whole total moves into the first segment, so the
				// bar reads as one piece.
				if (g_type[0] == g_type[1] && g_type[1] == g_type[2])
				{
					value1 = total_value;
					value2 = 0;
					value3 = 0;
				}
			}
			// Positive values give shares that sum to 1; for example, 5, 3 and 2 give 0.5, 0.3 and
			// 0.2.
			gauges_ratio[0] = value1 > 0 ? (float)value1 / (float)total_value : 0;
			gauges_ratio[1] = value2 > 0 ? (float)value2 / (float)total_value : 0;
			gauges_ratio[2] = value3 > 0 ? (float)value3 / (float)total_value : 0;

			if (total_width < 0f)
				total_width = gauges[0].transform.localScale.x + gauges[1].transform.localScale.x + gauges[2].transform.localScale.x;
			float _x = total_width;

			scale_value[0].Set(
					_x * gauges_ratio[0],
					gauges[0].transform.localScale.y,
					gauges[0].transform.localScale.z
			);
			scale_value[1].Set(
					_x * gauges_ratio[1],
					gauges[1].transform.localScale.y,
					gauges[1].transform.localScale.z
			);
			scale_value[2].Set(
					_x * gauges_ratio[2],
					gauges[2].transform.localScale.y,
					gauges[2].transform.localScale.z
			);

			gauges[0].transform.localScale = scale_value[0];
			gauges[1].transform.localScale = scale_value[1];
			gauges[2].transform.localScale = scale_value[2];

			Init();
		}

		public void SetGaugeType(byte[] g_type)
		{
			gauge_type = g_type;
			for (int i = 0; i < g_type.Length; ++i)
			{
				// Types 1 to 3 select tex_gauge[type - 1]; any other value keeps the segment's
				// current texture.
				switch (g_type[i])
				{
					case 1:
						gauges[i].SetTexture(tex_gauge[0]);
						break;
					case 2:
						gauges[i].SetTexture(tex_gauge[1]);
						break;
					case 3:
						gauges[i].SetTexture(tex_gauge[2]);
						break;
					default:
						break;
				}
			}
		}
		public void SetGaugeNow(float gauge)
		{
			float _value = 0f;
			// For example, shares of 0.5, 0.3 and 0.2 with gauge 0.65 fill segment 0, fill segment
			// 1 to (0.65 - 0.5) / 0.3 = 0.5, and empty segment 2.
			for (int i = 0; i < 3; ++i)
			{
				_value+=gauges_ratio[i];
				if (_value <= gauge && gauges_ratio[i] > 0f)
				{
					gauges[i].SetGaugeNow(1f);
				}
				else
				{
					float _v = gauge-(_value-gauges_ratio[i]);
					if (_v > 0f && gauges_ratio[i] > 0f)
						gauges[i].SetGaugeNow(_v/gauges_ratio[i]);
					else
						gauges[i].SetGaugeNow(0f);
				}
			}
		}

		/// <summary>
		/// Returns the type of the last segment with any fill, or 0 if all are empty, and expects
		/// SetGaugeType to have stored the types.
		/// </summary>
		public byte GetCurrentGuageType()
		{
			for (int i = 2; i >= 0; --i)
			{
				if (gauges[i].cur_gauge > 0f)
				{
					return gauge_type[i];
				}
			}
			return 0;
		}
		public void SetGauge(float gauge)
		{
			float _value = 0f;
			for (int i = 0; i < 3; ++i)
			{
				_value+=gauges_ratio[i];
				if (_value <= gauge && gauges_ratio[i] > 0f)
				{
					gauges[i].SetGaugeNow(1f);
				}
				else
				{
					float _v = gauge-(_value-gauges_ratio[i]);
					if (_v > 0f && gauges_ratio[i] > 0f)
						gauges[i].SetGauge(_v/gauges_ratio[i]);
					else
						gauges[i].SetGaugeNow(0f);
				}
			}
		}
	}
}

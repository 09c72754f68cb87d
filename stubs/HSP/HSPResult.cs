// Stand-in for the HSP SDK's HSPResult (NHN Hangame Smart Platform): outcome of an SDK call.
public class HSPResult
{
	private int code;
	private int detailCode;

	public HSPResult(int code, int detailCode = 0)
	{
		this.code = code;
		this.detailCode = detailCode;
	}

	public bool IsSuccess()
	{
		return code == 0;
	}

	public int GetCode()
	{
		return code;
	}

	public override string ToString()
	{
		return string.Format("HSPResult(Code={0:x}, DetailCode={1:x})", code, detailCode);
	}
}

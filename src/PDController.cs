/// <summary>
/// Returns P times the error plus D times the error's rate of change, where the error is target
/// minus actual. For example, with P 2, D 0.5, error 3, a previous error of 1 and dt 0.1, the
/// output is 6 + 10 = 16. Clear zeroes the stored previous error.
/// </summary>
public class PDController
{
    private float _px;
    private float _dx;
    private float _lastError;

    public PDController(float proportionalTerm, float derivativeTerm)
    {
        this._px = proportionalTerm;
        this._dx = derivativeTerm;
    }

    public float ProportionalTerm
    {
        get
        {
            return this._px;
        }
    }

    public float DerivativeTerm
    {
        get
        {
            return this._dx;
        }
    }

    public void SetProportional(float value)
    {
        this._px = value;
    }

    public void SetDerivative(float value)
    {
        this._dx = value;
    }

    public float Update(float target, float actual, float deltaTime)
    {
        float e = target - actual;
        float derivative = (e - this._lastError) / deltaTime;
        this._lastError = e;
        return this._px * e + this._dx * derivative;
    }

    public void Clear()
    {
        this._lastError = 0f;
    }
}

[System.Serializable]
public class Hysteresis<T>
{
    private T _minTrigger;
    private T _maxTrigger;
    private T _value;
    private bool _state;
    private bool _trueOnLowValues;

    public T Value
    {
        get => _value;
        set
        {
            // The new value is stored, then tested against the triggers. Between the two triggers
            // the state is kept, which gives the hysteresis.
            _value = value;
            if((dynamic)_value <= _minTrigger)
            {
                _state = true;
            }
            if((dynamic)_value >= _maxTrigger)
            {
                _state = false;
            }
        }
    }

    /// <summary>
    /// With trueOnLowValues false the meaning is inverted, so the result is true after crossing the
    /// maximum.
    /// </summary>
    public bool GetState() => _trueOnLowValues ? _state : !_state;
    public bool IsTrue => GetState();

    public Hysteresis(T minTrigger, T maxTrigger, T defaultValue = default, bool defaultState = false, bool trueOnLowValues = true)
    {
        _minTrigger = minTrigger;
        _maxTrigger = maxTrigger;
        _value = defaultValue;
        _state = defaultState;
        _trueOnLowValues = trueOnLowValues;
    }
}

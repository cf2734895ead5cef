/*
 * Base for tutorial steps: each one is filled from serialized data, runs through Execute, and
 * reports that it has finished by calling the callback it was given.
 */
using static JsonSerializable;

public abstract class TutorialCommand : ISerializable
{
    private string _stepId = string.Empty;

    public string StepId
    {
        get
        {
            return _stepId;
        }
        set
        {
            _stepId = value;
        }
    }

    protected TutorialCommand()
    {
    }

    public abstract void Execute(System.Action callback);

    public virtual void CheckInterrupt()
    {
    }

    public abstract void Serialize(IStreamSerializer s);

    public virtual string Info()
    {
        // StepId defaults to empty, so this gives "NoopCommand"; with StepId "4" it gives
        // "4NoopCommand".
        return StepId + GetType().Name;
    }
}

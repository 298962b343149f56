/// <summary>
/// Base for tutorial steps: it holds the step's ID, its scene and the IDs of the steps before and
/// after it, which TutorialManager follows. Entering the matching scene sets HasStarted and calls
/// Begin. Update does nothing by default, and IsComplete returns false.
/// </summary>
public class TutorialStep
{
    public TutorialStepId ID { get { return m_id; } }
    public TutorialStepId PrevStep { get { return m_previousStep; } }
    public TutorialStepId NextStep { get { return m_nextStep; } }
    public bool Complete { get; set; }
    public bool HasStarted { get; protected set; }

    private TutorialStepId m_id;
    private string m_scene;
    private TutorialStepId m_previousStep;
    private TutorialStepId m_nextStep;

    public TutorialStep(TutorialStepId id, string scene, TutorialStepId prev, TutorialStepId nextStep)
    {
        m_id = id;
        m_scene = scene;
        m_previousStep = prev;
        m_nextStep = nextStep;
    }

    public virtual void OnSceneEnter(string scene)
    {
        if (scene == m_scene)
        {
            HasStarted = true;
            Begin();
        }
    }

    public virtual void Begin()
    {
    }

    public virtual void Update()
    {
    }

    public virtual bool IsComplete()
    {
        return false;
    }
}

namespace exnMediatorLib
{
    public enum ProjMdtrActions { ExportWbsMsrmnts }

    /// <summary>
    /// The mediator that the interfaces are joined to
    /// </summary>
    public class MediatorBase
    {
    }

    public abstract class MediatorIntfc
    {
        protected MediatorBase m_Mediator;

        public MediatorIntfc(MediatorBase mediatorBase)
        {
            m_Mediator = mediatorBase;
        }

        public abstract object IntfcExec(ProjMdtrActions ActionId, object prms);
    }
}

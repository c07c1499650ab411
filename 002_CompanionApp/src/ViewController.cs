namespace CompanionApp
{
    /// <summary>
    /// Base controller for a single view owned by a root controller.
    /// </summary>
    public class ViewController
    {
        protected IView mView;
        protected IModel mModel;
        protected RootViewController mRootController;

        /// <summary>
        /// Derived controllers override this and should call the base so that mView and
        /// mRootController are set.
        /// </summary>
        public virtual void Init(IView view, RootViewController root)
        {
            mView = view;
            mRootController = root;
        }

        public virtual void UnInit()
        {
            mView = null;
            mRootController = null;
        }
    }
}

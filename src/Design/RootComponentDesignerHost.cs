/*
 * Wraps a designer host so that, for designers handed this wrapper, the root component appears to
 * be the element container of the real root's UIElementDesigner. Designer lookups, the
 * InTransaction flag, TransactionClosed subscriptions, and adding or removing service instances
 * are passed straight to the wrapped host. GetService returns this wrapper for IDesignerHost and
 * delegates every other service type. Because it returns itself for that one type, code that asks
 * this provider for the host stays inside the wrapped view and keeps seeing the substituted root.
 */
using System;
using System.ComponentModel.Design;
using System.ComponentModel;

namespace Renvaren.UIElements.Design
{
    internal class RootComponentDesignerHost: IDesignerHost
    {
        /// <summary>
        /// The wrapped host is stored without a null check, and every forwarding member
        /// dereferences it.
        /// </summary>
        public RootComponentDesignerHost(IDesignerHost designerHost)
        {
            this.m_designerHost = designerHost;
        }

        #region IDesignerHost Members

        void IDesignerHost.Activate()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        event EventHandler IDesignerHost.Activated
        {
            add { throw new Exception("The method or operation is not implemented."); }
            remove { throw new Exception("The method or operation is not implemented."); }
        }

        IContainer IDesignerHost.Container
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        IComponent IDesignerHost.CreateComponent(Type componentClass, string name)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        IComponent IDesignerHost.CreateComponent(Type componentClass)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        DesignerTransaction IDesignerHost.CreateTransaction(string description)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        DesignerTransaction IDesignerHost.CreateTransaction()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        event EventHandler IDesignerHost.Deactivated
        {
            add { throw new Exception("The method or operation is not implemented."); }
            remove { throw new Exception("The method or operation is not implemented."); }
        }

        void IDesignerHost.DestroyComponent(IComponent component)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Designers come from the wrapped host, so the same designer instances are seen through
        /// either host.
        /// </summary>
        IDesigner IDesignerHost.GetDesigner(IComponent component)
        {
            return this.m_designerHost.GetDesigner(component);
        }

        Type IDesignerHost.GetType(string typeName)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        bool IDesignerHost.InTransaction
        {
            get { return this.m_designerHost.InTransaction; }
        }

        event EventHandler IDesignerHost.LoadComplete
        {
            add { throw new Exception("The method or operation is not implemented."); }
            remove { throw new Exception("The method or operation is not implemented."); }
        }

        bool IDesignerHost.Loading
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// For example, if the real root has a UIElementDesigner, that designer's ElementContainer
        /// is returned in place of the root. If the root is null or its designer is of another
        /// type, the real root is returned.
        /// </summary>
        IComponent IDesignerHost.RootComponent
        {
            get {
                IComponent actualRootComponent = this.m_designerHost.RootComponent;
                if (actualRootComponent != null)
                {
                    UIElementDesigner elementDesigner = m_designerHost.GetDesigner(actualRootComponent) as UIElementDesigner;
                    if (elementDesigner != null)
                    {
                        return elementDesigner.ElementContainer;
                    }
                }
                // Reads the wrapped host's RootComponent again rather than reusing the local
                // value.
                return this.m_designerHost.RootComponent;
            }
        }

        string IDesignerHost.RootComponentClassName
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// Handlers are attached to the wrapped host's event, so they fire for transactions closed
        /// there and are detached from that same event.
        /// </summary>
        event DesignerTransactionCloseEventHandler IDesignerHost.TransactionClosed
        {
            add { this.m_designerHost.TransactionClosed += value; }
            remove { this.m_designerHost.TransactionClosed -= value; }
        }

        event DesignerTransactionCloseEventHandler IDesignerHost.TransactionClosing
        {
            add { throw new Exception("The method or operation is not implemented."); }
            remove { throw new Exception("The method or operation is not implemented."); }
        }

        string IDesignerHost.TransactionDescription
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        event EventHandler IDesignerHost.TransactionOpened
        {
            add { throw new Exception("The method or operation is not implemented."); }
            remove { throw new Exception("The method or operation is not implemented."); }
        }

        event EventHandler IDesignerHost.TransactionOpening
        {
            add { throw new Exception("The method or operation is not implemented."); }
            remove { throw new Exception("The method or operation is not implemented."); }
        }

        #endregion

        #region IServiceContainer Members

        void IServiceContainer.AddService(Type serviceType, ServiceCreatorCallback callback, bool promote)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        void IServiceContainer.AddService(Type serviceType, ServiceCreatorCallback callback)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// IDesignerHost extends IServiceContainer, so this cast holds for any wrapped host, and
        /// the added service lives in that host's container.
        /// </summary>
        void IServiceContainer.AddService(Type serviceType, object serviceInstance, bool promote)
        {
			((IServiceContainer)m_designerHost).AddService(serviceType, serviceInstance, promote);
        }

        void IServiceContainer.AddService(Type serviceType, object serviceInstance)
        {
			((IServiceContainer)m_designerHost).AddService(serviceType, serviceInstance);
        }

        void IServiceContainer.RemoveService(Type serviceType, bool promote)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Removal goes to the same wrapped container that AddService writes to.
        /// </summary>
        void IServiceContainer.RemoveService(Type serviceType)
        {
			((IServiceContainer)m_designerHost).RemoveService(serviceType);
        }

        #endregion

        #region IServiceProvider Members

        /// <summary>
        /// Only IDesignerHost is intercepted here. Every other request, including one for
        /// IServiceContainer, is answered by the wrapped host and not by this wrapper.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            if (serviceType == typeof(IDesignerHost))
            {
                return this;
            }
            return m_designerHost.GetService(serviceType);
        }

        #endregion

        /// <summary>
        /// The designer host that every forwarding member delegates to.
        /// </summary>
        private IDesignerHost m_designerHost;
    }
}

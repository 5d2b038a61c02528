// Stand-in for AndroidX.Fragment.App: fragment activities, fragments and dialog fragments whose
// lifecycle follows their activity, and the fragment manager with transactions and a back stack.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace AndroidX.Fragment.App;

public class FragmentActivity : Activity
{
    private FragmentManager _fragments;

    public FragmentManager SupportFragmentManager => _fragments ??= new FragmentManager(this);

    // Back pops the fragment back stack first.
    public override void OnBackPressed()
    {
        if (!SupportFragmentManager.PopBackStackImmediate())
            base.OnBackPressed();
    }

    internal override void PerformCreate()
    {
        base.PerformCreate();
        SupportFragmentManager.Dispatch(Fragment.ViewCreated);
    }

    internal override void PerformStart()
    {
        base.PerformStart();
        SupportFragmentManager.Dispatch(Fragment.Started);
    }

    internal override void PerformResume()
    {
        base.PerformResume();
        SupportFragmentManager.Dispatch(Fragment.Resumed);
    }

    internal override void PerformPause()
    {
        SupportFragmentManager.Dispatch(Fragment.Started);
        base.PerformPause();
    }

    internal override void PerformStop()
    {
        SupportFragmentManager.Dispatch(Fragment.ViewCreated);
        base.PerformStop();
    }

    internal override void PerformDestroy()
    {
        SupportFragmentManager.Dispatch(Fragment.Initial);
        base.PerformDestroy();
    }
}

public class Fragment : Java.Lang.Object
{
    internal const int Initial = 0, CreatedState = 1, ViewCreated = 2, Started = 3, Resumed = 4;
    internal int State;
    internal int ContainerId;
    internal FragmentManager Manager;
    private View _view;

    public FragmentActivity Activity => Manager?.Host;
    public Resources Resources => (Activity ?? throw new InvalidOperationException("Fragment " + this + " not attached to a context.")).Resources;
    public View View => _view;
    public string Tag { get; internal set; }
    public int Id => ContainerId;
    public Bundle Arguments { get; set; }
    public bool IsAdded => Manager != null && !IsRemoving;
    public bool IsRemoving { get; internal set; }
    public FragmentManager FragmentManager => Manager;

    public virtual void OnCreate(Bundle savedInstanceState)
    {
    }

    public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

    public virtual void OnViewCreated(View view, Bundle savedInstanceState)
    {
    }

    public virtual void OnViewStateRestored(Bundle savedInstanceState)
    {
    }

    public virtual void OnStart()
    {
    }

    public virtual void OnResume()
    {
    }

    public virtual void OnPause()
    {
    }

    public virtual void OnStop()
    {
    }

    public virtual void OnDestroyView()
    {
    }

    public virtual void OnDestroy()
    {
    }

    public virtual void OnDetach()
    {
    }

    public virtual void OnSaveInstanceState(Bundle outState)
    {
    }

    internal virtual void CreateView(ViewGroup container)
    {
        _view = OnCreateView(Activity.LayoutInflater, container, null);
        if (_view != null)
        {
            container?.AddView(_view);
            OnViewCreated(_view, null);
        }
        OnViewStateRestored(null);
    }

    internal virtual void DestroyView()
    {
        (_view?.Parent as ViewGroup)?.RemoveView(_view);
        _view = null;
    }

    internal virtual void AfterStart()
    {
    }

    internal virtual void BeforeStop()
    {
    }
}

// Shows its view in a Dialog while started; dismissing removes the fragment.
public class DialogFragment : Fragment
{
    public const int StyleNoFrame = 2;
    private bool _dismissed;

    public Dialog Dialog { get; private set; }

    /// <summary>
    /// Empty in this stub, so the style and theme are ignored, unlike AndroidX, which applies them
    /// to the dialog.
    /// </summary>
    public void SetStyle(int style, int theme)
    {
    }

    public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

    public void Show(FragmentManager manager, string tag)
    {
        _dismissed = false;
        manager.BeginTransaction().Add(this, tag).Commit();
    }

    public virtual void Dismiss()
    {
        if (!_dismissed)
        {
            _dismissed = true;
            Dialog?.Dismiss();
            Manager?.BeginTransaction().Remove(this).Commit();
        }
    }

    internal override void CreateView(ViewGroup container)
    {
        Dialog = OnCreateDialog(null);
        Dialog.DismissEvent += (s, e) => Dismiss();
        base.CreateView(null);
        if (View != null)
            Dialog.SetContentView(View);
    }

    internal override void AfterStart() => Dialog?.Show();
    internal override void BeforeStop() => Dialog?.Hide();

    internal override void DestroyView()
    {
        _dismissed = true;
        Dialog?.Dismiss();
        Dialog = null;
        base.DestroyView();
    }
}

public class FragmentTransaction : Java.Lang.Object
{
    internal readonly List<(char kind, Fragment fragment, int container, string tag)> Ops = new List<(char, Fragment, int, string)>();
    internal readonly List<Fragment> Replaced = new();
    internal bool ToBackStack;
    private readonly FragmentManager _manager;

    internal FragmentTransaction(FragmentManager manager)
    {
        _manager = manager;
    }

    public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag = null) => Op('a', fragment, containerViewId, tag);
    public FragmentTransaction Add(Fragment fragment, string tag) => Op('a', fragment, 0, tag);
    public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag = null) => Op('r', fragment, containerViewId, tag);
    public FragmentTransaction Remove(Fragment fragment) => Op('d', fragment, 0, null);

    public FragmentTransaction AddToBackStack(string name)
    {
        // The name is ignored, unlike AndroidX, which records it on the back-stack entry.
        ToBackStack = true;
        return this;
    }

    private FragmentTransaction Op(char kind, Fragment fragment, int container, string tag)
    {
        Ops.Add((kind, fragment, container, tag));
        return this;
    }

    // Runs on the main looper's next turn, as Android does.
    public int Commit()
    {
        _manager.Enqueue(this);
        // The return value is always 0, and committing the same transaction twice queues it twice,
        // unlike AndroidX, which returns the back-stack entry id (or a negative number without
        // AddToBackStack) and throws on a second commit.
        return 0;
    }

    /// <summary>
    /// A transaction marked with AddToBackStack still runs and joins the back stack here, unlike
    /// AndroidX, whose commitNow throws IllegalStateException in that case.
    /// </summary>
    public void CommitNow() => AndroidDevice.RunOnMain(() => _manager.Execute(this));
}

public class FragmentManager : Java.Lang.Object
{
    internal readonly FragmentActivity Host;
    private readonly List<Fragment> _added = new();
    private readonly List<FragmentTransaction> _backStack = new();
    private readonly List<FragmentTransaction> _pending = new();
    private int _state;

    internal FragmentManager(FragmentActivity host)
    {
        Host = host;
    }

    public IList<Fragment> Fragments => _added.ToList();
    public int BackStackEntryCount => _backStack.Count;

    public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
    public Fragment FindFragmentById(int id) => _added.LastOrDefault(f => f.ContainerId == id);
    public void PopBackStack() => AndroidDevice.Post(() => PopBackStackImmediate());

    // Undoes the last back-stack transaction: its fragments go, the ones it replaced come back.
    public bool PopBackStackImmediate()
    {
        ExecutePendingTransactions();
        var t = _backStack.LastOrDefault();
        if (t == null)
            return false;
        _backStack.Remove(t);
        foreach (var (kind, f, container, tag) in Enumerable.Reverse(t.Ops))
        {
            if (kind == 'd')
                Attach(f, f.ContainerId, f.Tag);
            else
                Detach(f, false);
        }
        t.Replaced.ForEach(f => Attach(f, f.ContainerId, f.Tag));
        return true;
    }

    public bool ExecutePendingTransactions()
    {
        List<FragmentTransaction> pending;
        lock (_pending)
        {
            pending = _pending.ToList();
            _pending.Clear();
        }
        pending.ForEach(Execute);
        return pending.Count > 0;
    }

    internal void Enqueue(FragmentTransaction t)
    {
        lock (_pending)
            _pending.Add(t);
        AndroidDevice.Post(() => ExecutePendingTransactions());
    }

    internal void Execute(FragmentTransaction t)
    {
        foreach (var (kind, f, container, tag) in t.Ops)
        {
            if (kind == 'r')
            {
                foreach (var old in _added.Where(x => x.ContainerId == container && x != f).ToList())
                {
                    t.Replaced.Add(old);
                    Detach(old, t.ToBackStack);
                }
            }
            if (kind == 'd')
                Detach(f, t.ToBackStack);
            else
                Attach(f, container, tag);
        }
        if (t.ToBackStack)
            _backStack.Add(t);
    }

    private void Attach(Fragment f, int container, string tag)
    {
        if (!_added.Contains(f))
        {
            (f.ContainerId, f.Tag, f.IsRemoving) = (container, tag ?? f.Tag, false);
            _added.Add(f);
            MoveTo(f, _state);
        }
    }

    // A fragment kept for the back stack only loses its view.
    private void Detach(Fragment f, bool keep)
    {
        if (_added.Remove(f))
        {
            f.IsRemoving = true;
            MoveTo(f, keep ? Fragment.CreatedState : Fragment.Initial);
        }
    }

    // Moves the host's state, taking every added fragment along.
    internal void Dispatch(int state)
    {
        _state = state;
        _added.ToList().ForEach(f => MoveTo(f, state));
    }

    private void MoveTo(Fragment f, int target)
    {
        for (; f.State < target; f.State++)
        {
            switch (f.State)
            {
                case Fragment.Initial:
                    f.Manager = this;
                    f.OnCreate(null);
                    break;
                case Fragment.CreatedState:
                    f.CreateView(f.ContainerId == 0 ? null : Host.FindViewById(f.ContainerId) as ViewGroup
                        ?? throw new ArgumentException("No view found for id 0x" + f.ContainerId.ToString("x") + " (" + AndroidDevice.IdName(f.ContainerId) + ") for fragment " + f.GetType().Name));
                    break;
                case Fragment.ViewCreated:
                    f.OnStart();
                    f.AfterStart();
                    break;
                case Fragment.Started:
                    f.OnResume();
                    break;
            }
        }
        for (; f.State > target; f.State--)
        {
            switch (f.State)
            {
                case Fragment.Resumed:
                    f.OnPause();
                    break;
                case Fragment.Started:
                    f.BeforeStop();
                    f.OnStop();
                    break;
                case Fragment.ViewCreated:
                    f.OnDestroyView();
                    f.DestroyView();
                    break;
                case Fragment.CreatedState:
                    f.OnDestroy();
                    f.OnDetach();
                    f.Manager = null;
                    break;
            }
        }
    }
}

using System;
using System.Reflection;

namespace CardMaker.Common
{
    /// <summary>
    /// State machine of an owner: calls the owner's private &lt;State&gt;_Init, _Proc and _Term by
    /// name, each of which may be absent. Starts in state 0, whose Init runs at the first update.
    /// A set() shows in get() at once; the change itself runs at the next update: Term of the old
    /// state, Init of the new one (a set() made in Init wins before Proc runs), then Proc.
    /// </summary>
    public class Mode<TOwner, TState> where TState : struct, Enum
    {
        /// <summary>
        /// What get() hands back: reads as the state and as its number.
        /// </summary>
        public struct Value
        {
            private int state_;

            public Value(int state)
            {
                state_ = state;
            }

            public static implicit operator int(Value value)
            {
                return value.state_;
            }

            public static implicit operator TState(Value value)
            {
                return (TState)Enum.ToObject(typeof(TState), value.state_);
            }

            public override string ToString()
            {
                return ((TState)this).ToString();
            }
        }

        private const int None = -1;
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>
        /// Handlers are looked up once per owner type and state enum.
        /// </summary>
        private static Action<TOwner>[] init_;
        private static Action<TOwner>[] proc_;
        private static Action<TOwner>[] term_;

        private TOwner owner_;
        private int current_ = None;
        private int next_ = 0;

        public Mode(TOwner owner)
        {
            owner_ = owner;
            if (null == init_)
            {
                string[] names = Enum.GetNames(typeof(TState));
                Array values = Enum.GetValues(typeof(TState));
                int count = 0;
                foreach (object v in values)
                {
                    count = Math.Max(count, Convert.ToInt32(v) + 1);
                }
                var init = new Action<TOwner>[count];
                var proc = new Action<TOwner>[count];
                var term = new Action<TOwner>[count];
                for (int i = 0; i < names.Length; ++i)
                {
                    int index = Convert.ToInt32(values.GetValue(i));
                    if (index < 0)
                    {
                        continue;
                    }
                    string name = Enum.GetName(typeof(TState), values.GetValue(i));
                    init[index] = find(name + "_Init");
                    proc[index] = find(name + "_Proc");
                    term[index] = find(name + "_Term");
                }
                proc_ = proc;
                term_ = term;
                init_ = init;
            }
        }

        private static Action<TOwner> find(string name)
        {
            for (Type type = typeof(TOwner); null != type; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(name, Flags | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (null != method && typeof(void) == method.ReturnType)
                {
                    return (Action<TOwner>)Delegate.CreateDelegate(typeof(Action<TOwner>), method);
                }
            }
            return null;
        }

        public void set(TState state)
        {
            next_ = Convert.ToInt32(state);
        }

        public void set(int state)
        {
            next_ = state;
        }

        /// <summary>
        /// The state last set, even if its Init has not run yet.
        /// </summary>
        public Value get()
        {
            return new Value((None != next_) ? next_ : current_);
        }

        public void update()
        {
            while (None != next_)
            {
                int next = next_;
                next_ = None;
                call(term_, current_);
                current_ = next;
                call(init_, current_);
            }
            call(proc_, current_);
        }

        private void call(Action<TOwner>[] handlers, int state)
        {
            if (0 <= state && state < handlers.Length && null != handlers[state])
            {
                handlers[state](owner_);
            }
        }
    }
}

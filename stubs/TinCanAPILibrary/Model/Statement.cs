// Stand-in for the TinCan library's Statement: actor, verb, object and context under a new
// statement id (a UUID), written as {"id": ..., "actor": {...}, "verb": {...}, "object": {...},
// "context": {...}}. The program adds "version" and "timestamp" itself.
using System;

namespace RusticiSoftware.TinCanAPILibrary.Model
{
    public class Statement
    {
        public Statement(Actor objActor, StatementVerb objVerb, Activity objActivity, Context objContext)
        {
            Id = Guid.NewGuid().ToString();
            Actor = objActor;
            Verb = objVerb;
            Object = objActivity;
            Context = objContext;
        }

        public string Id { get; private set; }

        public Actor Actor { get; private set; }

        public StatementVerb Verb { get; private set; }

        public Activity Object { get; private set; }

        public Context Context { get; private set; }
    }
}

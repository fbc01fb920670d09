/*
 * Lazily builds one shared instance by double-checked locking: the outer test skips locking once
 * built, the inner stops two racing threads both constructing.
 */
using System;


namespace BeldeZo.Data
{
    public sealed class Singleton
    {
        private static readonly object syncRoot = new Object();

        private static Singleton instance = null;

        private Singleton()
        {

        }

        public static Singleton Instance
        {
            get
            {
				if (instance == null)
				{
					lock (syncRoot)
					{
						if (instance == null)
						{
							instance = new Singleton();
						}
					}
				}
				return instance;
            }
        }
	}

}

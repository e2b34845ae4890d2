/*
 * Lets a generator add one level, given prices, start, name and template.
 */
using System;

namespace OptL
{
    public interface ITemplateBuilder
    {
        void AddLevel(decimal level0, decimal level1, DateTime start, DBParser spotDb, float fractLength, string name, string description, string template);
    }
}

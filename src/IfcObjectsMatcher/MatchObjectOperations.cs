/*
 * Merges MatchObject trees that share a Name by combining their child properties recursively and
 * their string values up to a shared cap. SelectUniqObjects builds one merged copy per distinct
 * name, DoMerge pairs children by Name, and mergeObjectValues unions their values. The cap is one
 * static field per closed generic type, so setting ValueItemsMaxNumber changes every later merge
 * for that TColl and TAssocObj pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IfcObjectsMatcher
{
    public static class MatchObjectOperations<TColl, TAssocObj> where TColl : ICollection<MatchObject<TAssocObj>>, new()
    {
        /// <summary>
        /// Upper bound on a target's Values count: values already above it are kept, and only new
        /// values are refused.
        /// </summary>
        private static int valueItemsMaxNumber = 10;

        public static int ValueItemsMaxNumber
        {
            get { return valueItemsMaxNumber; }
            set { valueItemsMaxNumber = value; }
        }


        public static TColl SelectUniqObjects(TColl MatchObjectsList, bool mergeObjects)
        {
            TColl uniqObjectsList = new TColl();

            foreach (MatchObject<TAssocObj> mo in MatchObjectsList)
            {
                MatchObject<TAssocObj> newo = new MatchObject<TAssocObj>(mo);

                // Only the first object of each name does any work: it scans the whole input and
                // merges every same-named object, itself included, into a copy of itself, so later
                // duplicates are skipped. First-appearance order is kept, and the cost grows with
                // the square of the input size.
                if (uniqObjectsList.Where(a => a.Name == newo.Name).Count() == 0)
                {
                    foreach (MatchObject<TAssocObj> o in MatchObjectsList)
                    {
                        if (newo.Name == o.Name)
                        {
                            newo = DoMerge(o, newo);
                        }
                    }
                    uniqObjectsList.Add(newo);
                }
            }
            return uniqObjectsList;
        }




        /// <summary>
        /// Recursively merges child properties by Name into mergeToObject, in place, and returns it.
        /// </summary>
        private static MatchObject<TAssocObj> DoMerge(MatchObject<TAssocObj> mergeFromObject, MatchObject<TAssocObj> mergeToObject)
        {
            if (mergeToObject == null) return null;


            //hack for first recurency iteration
            if (mergeToObject.Properties.Count > 1)
            {
                // When the target has more than one child, its own children are first merged into
                // a copy cleared of children, so same-named siblings are combined before anything
                // from mergeFromObject is added.
                MatchObject<TAssocObj> tempNewObj = new MatchObject<TAssocObj>(mergeToObject);
                tempNewObj.Properties.Clear();
                tempNewObj = DoMerge(mergeToObject, tempNewObj);
                mergeToObject.Properties.Clear();
                foreach (MatchObject<TAssocObj> p in tempNewObj.Properties) mergeToObject.Properties.Add(p);
            }





            if (mergeFromObject == null) return mergeToObject;

            bool isSet;
            foreach (MatchObject<TAssocObj> p in mergeFromObject.Properties)
            {
                isSet = false;
                foreach (MatchObject<TAssocObj> pp in mergeToObject.Properties)
                {
                    if (p.Name == pp.Name)
                    {
                        //to juz jest
                        isSet = true;

                        //zmiana wartosci
                        
                        
                        mergeObjectValues(p, pp);


                        // Recursing here merges grandchildren by name as well, and pp is updated
                        // in place.
                        DoMerge(p, pp);
                    }
                }
                //wstawienie galezi
                if (!isSet)
                {
                    // A source child with no name match is appended as a new MatchObject built
                    // from p.
                    mergeToObject.Properties.Add(new MatchObject<TAssocObj>(p));
                }
            }

            return mergeToObject;
        }


        private static void mergeObjectValues(MatchObject<TAssocObj> mergeFromObject, MatchObject<TAssocObj> mergeToObject)
        {
            foreach (string value in mergeFromObject.Values)
            {
                // With the default cap of 10, a target holding 9 values and a source with 3 new
                // ones gains one value, then the loop stops.
                if (mergeToObject.Values.Count >= valueItemsMaxNumber) break;
                else if (!mergeToObject.Values.Contains(value)) mergeToObject.AddValue(value);
            }


        }




    }
}

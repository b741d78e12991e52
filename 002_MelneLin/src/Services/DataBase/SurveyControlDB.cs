/*
 * Persists SurveyControlModel rows over BaseData and reads single settings from the row with a
 * given ID. Save follows the same update-then-insert rule as the other DB classes. Each getter
 * returns a fixed default when the row is missing or the lookup throws, so callers always get a
 * number.
 */
using MelneLin.MVVM.Models;

namespace MelneLin.Services.DataBase
{
    class SurveyControlDB : BaseData
    {
        public async Task<int> SaveItemAsync(object item)
        {
            try
            {
                if (item == null)
                    return -1;

                if ((((SurveyControlModel)item).ID) != 0)
                {
                    // This unqualified call resolves to the inherited generic
                    // BaseData.UpdateItemAsync, since this class declares no method of that name.
                    int rows = await UpdateItemAsync<SurveyControlModel>(item);
                    if (rows <= 0)
                        return await base.SaveItemAsync<SurveyControlModel>(item);
                    else
                    {
                        return rows;
                    }
                }
                else
                    return await base.SaveItemAsync<SurveyControlModel>(item);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public async Task<SurveyControlModel> GetItemAsync(object item)
        {
            try
            {
                if (item == null)
                    return null;

                return await base.GetItemAsync<SurveyControlModel>(x => x.ID.Equals((int)item));

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Defaults to 0.01 when no row has the ID or the lookup fails, for example when item is
        /// null or not a boxed int.
        /// </summary>
        public async Task<double> GetStability(object item)
        {
            try
            {
                // Each getter runs its own query, so reading all four settings costs four separate
                // lookups of the same row.
                var surveyControlModel = await base.GetItemAsync<SurveyControlModel>(x => x.ID.Equals((int)item));
                if (surveyControlModel == null)
                    return 0.01;

                return surveyControlModel.Stability;

            }
            catch (Exception)
            {
                return 0.01;
            }
        }

        /// <summary>
        /// Uses the same lookup as GetStability, falling back to 0.3.
        /// </summary>
        public async Task<double> GetMotion(object item)
        {
            try
            {
                var surveyControlModel = await base.GetItemAsync<SurveyControlModel>(x => x.ID.Equals((int)item));
                if (surveyControlModel == null)
                    return 0.3;

                return surveyControlModel.Motion;

            }
            catch (Exception)
            {
                return 0.3;
            }
        }

        /// <summary>
        /// Falls back to 2 when the row is absent or the lookup throws; the stored value is
        /// returned as a double.
        /// </summary>
        public async Task<double> GetTapLockout(object item)
        {
            try
            {
                var surveyControlModel = await base.GetItemAsync<SurveyControlModel>(x => x.ID.Equals((int)item));
                if (surveyControlModel == null)
                    return 2;

                return surveyControlModel.TapLockout;

            }
            catch (Exception)
            {
                return 2;
            }
        }

        /// <summary>
        /// Falls back to 3 under the same conditions as the other getters.
        /// </summary>
        public async Task<double> GetPullLockout(object item)
        {
            try
            {
                var surveyControlModel = await base.GetItemAsync<SurveyControlModel>(x => x.ID.Equals((int)item));
                if (surveyControlModel == null)
                    return 3;

                return surveyControlModel.PullLockout;

            }
            catch (Exception)
            {
                return 3;
            }
        }
    }
}

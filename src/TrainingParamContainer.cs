/*
 * Keeps the training parameters built so far and returns the last added one that matches a patient
 * and extra arguments. When none matches, the factory type builds a new one, which is stored and
 * returned.
 */
using System.Collections.Generic;
using UnityEngine;
using HAExtensionMethods;
public class TrainingStartParamter<ParamType,ExtraArgsType>    where ParamType: TrainingParam<ExtraArgsType>
{
    private ParamType TrainingSpecific;
    private List<int> StartLevel;

    public TrainingStartParamter(ParamType p)
    {
        TrainingSpecific = p;
        StartLevel = new List<int>();
        StartLevel.Add(0);
        StartLevel.Add(0);
    }


}
public class TrainingParamContainer<ParamType,TrainingParamFactoryType,ExtraArgsType> 
    where ParamType: TrainingParam<ExtraArgsType>
    where TrainingParamFactoryType: TrainingParamFactory<ParamType,ExtraArgsType>,new()
{
    List<ParamType> Params = new List<ParamType>();

    public void Add(ParamType newParam)
    {
        Params.Add(newParam);
    }

    public ParamType GetParamForPatient(HA_Patient patient, ExtraArgsType extraArgs)
    {
        // searching backwards from the end of the list 
       
        ParamType foundParam = Params.FindLast(r => r.IsAssociatedWithPatient(patient, extraArgs));
        if (foundParam != null)
        {
            return foundParam;
        }

        // A miss builds a fresh param and appends it to the list, so a later lookup can find it
        // without building again.
        foundParam = new TrainingParamFactoryType().BuildForPatient(patient, extraArgs);
        Params.Add(foundParam);

        return foundParam;
    }

   


}

-- Stand-in for the BPM workflow database (BPMDBSetting.DBName): its one table that WellBatchAdjustResult joins.
CREATE TABLE BPMInstTasks(
    TaskID bigint PRIMARY KEY,
    State varchar(20)
)

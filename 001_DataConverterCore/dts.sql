-- Schema of dts.db, the local database that SqlLiteDalBase opens beside the program (read by SqlLiteTransBLL).
-- The build makes dts.db from this file (sqlite3 dts.db < dts.sql).
create table t_bd_table(product_code text, name text, source_name text, target_name text, tranform_type text);
create table t_bd_breakpoint(table_no text, break_point text);
